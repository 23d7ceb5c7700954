/*
 * Asset holding an editable array of Hint entries, created from the Custom menu in the Unity
 * editor.
 */
using App.Gateways.VrStuff;
using UnityEngine;

namespace App.Gateways.VrStuff
{
    [CreateAssetMenu(fileName = "HintScriptableObject", menuName = "Custom/HintScriptableObject", order = 1)]
    public class HintScriptableObject : ScriptableObject
    {
        public Hint[] hints;
    }
}
