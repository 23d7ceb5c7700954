/*
 * Asset holding the shared button prefab and the icon sprites the buttons bar builds from.
 */
using UnityEngine;

namespace App.Presentation.ButtonsBarComponents
{
    [CreateAssetMenu(fileName = "ButtonsBarScriptableObject", menuName = "Custom/ButtonsBarScriptableObject", order = 1)]
    public class ButtonsBarScriptableObject : ScriptableObject
    {
        /// <summary>
        /// The prefab must carry Button and Image, and Tooltip for the bar's ApplyScheme.
        /// </summary>
        [SerializeField] public GameObject Prefab;
        
        [SerializeField] public Sprite Quit;
        
        [SerializeField] public Sprite Settings;
        
        [SerializeField] public Sprite LaunchTourById;
        
        /// <summary>
        /// Shown while IsInVr is false; HeadsetOff shows while it is true.
        /// </summary>
        [SerializeField] public Sprite HeadsetOn;
        
        [SerializeField] public Sprite HeadsetOff;
        
        /// <summary>
        /// Shown in windowed mode; FullscreenOff shows in fullscreen.
        /// </summary>
        [SerializeField] public Sprite FullscreenOn;
        
        [SerializeField] public Sprite FullscreenOff;
        
        /// <summary>
        /// Shown on the regular side; Regular shows on the dollhouse side.
        /// </summary>
        [SerializeField] public Sprite Dollhouse;
        
        [SerializeField] public Sprite Regular;
        
        /// <summary>
        /// Shown while unmuted; SoundOff shows while muted.
        /// </summary>
        [SerializeField] public Sprite SoundOn;
        
        [SerializeField] public Sprite SoundOff;
    }
}
