/*
 * Keeps a static reference to the last instance to awaken, and ticks each listed shooter in order
 * whenever its ManageUpdate is called.
 */
using UnityEngine;

public class ShooterManager : MonoBehaviour {

    public Shooter[] shooters;
    public static ShooterManager instance;

    void Awake() {
        instance = this;
    }

    public void ManageUpdate() {
        for (int i = 0; i < shooters.Length; i++) {
            shooters[i].ManageUpdate();
        }   
    }
}
