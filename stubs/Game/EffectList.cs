// Stand-in for the game's EffectList (sounds and particles played at a point). Not the real game; nothing is shown
// here, so Create makes no objects.
using System;
using UnityEngine;

[Serializable]
public class EffectList
{
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1) =>
        new GameObject[0];
}
