using UnityEngine;

public class Castle : MonoBehaviour {

	public float lives;
	public float size;

	// Update is called once per frame
	void Update () {
        // A castle at zero lives is kept while victory or gameOver is set.
        if(lives<=0 && !Manager.victory && !Manager.gameOver)
        {
 
        lives = 0;
        Destroy(gameObject);

        }
	
	}
}
