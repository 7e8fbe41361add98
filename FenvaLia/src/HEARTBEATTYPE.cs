/*
 * Two heartbeat kinds, move and fight, plus None with value 2.
 */
using UnityEngine;
using FenvaLia;

namespace FenvaLia
{
    public enum HEARTBEATTYPE
    {
        HBMove = 0,
        HBFight,
        None,
    }
}
