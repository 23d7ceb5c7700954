/*
 * The back button asks the UI controller to return to the lobby. Each click on the other button
 * replaces its label with a random entry from words.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace App.Presentation
{
    public class ExtraControllerButtons : MonoBehaviour
    {
        [SerializeField] private Button backButton;
        [SerializeField] private Button nothingButton;

        [Inject] private UltimateUiController ultimateUiController;

        private readonly string[] words = new string[] {"Ничего", "нИчего", "ниЧего", "ничЕго", "ничеГо", "ничегО"};

        private void Start()
        {
            backButton.OnClickAsObservable().Subscribe(unit => ultimateUiController.IntentToLobby());
            // Random.Range with int bounds excludes the upper bound, so the index always stays
            // inside the array.
            nothingButton.OnClickAsObservable().Subscribe(unit =>
                nothingButton.GetComponentInChildren<Text>().text =
                    words[Random.Range(0, words.Length)]);
        }
    }
}
