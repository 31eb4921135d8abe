/*
 * Damages every living character of the chosen team, or of both teams, by a fixed amount each time
 * a timer of _rate seconds runs out, using Manager's Allies and Enemies lists. Nothing happens
 * without a Manager or after the battle has ended.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalDamage : MonoBehaviour
{
    public enum targetTeam
    {
        Ally,
        Enemy,
        Both
    }

    [SerializeField] private int _damage;
    [SerializeField] private float _rate;

    private float _currentRate;

    [SerializeField] private targetTeam _targetTeam;

    private void Start()
    {
        _currentRate = _rate;
    }

    void FixedUpdate()
    {
        if (!Manager.Instance)
            return;

        if (Manager.Instance.BattleEnded)
            return;

        // The timer starts at _rate, so the first hit lands after _rate seconds; a _rate of zero
        // or less hits on every physics step.
        if (_currentRate <= 0f)
        {
            _currentRate = _rate;
            if (_targetTeam == targetTeam.Ally || _targetTeam == targetTeam.Both)
            {
                DamageTeam(Manager.Instance.Allies);
            }

            if (_targetTeam == targetTeam.Enemy || _targetTeam == targetTeam.Both)
            {
                DamageTeam(Manager.Instance.Enemies);
            }               
        }
        else
        {
            _currentRate -= Time.deltaTime;
        }
    }

    void DamageTeam(List<Character> characters)
    {
        for (int i = 0; i < characters.Count; i++)
        {
            var character = characters[i];

            if (!character.Dead)
            {
                character.Damage(_damage, Vector3.zero, 0f, 0f, 0f);
            }
        }
    }
}
