/*
 * Drives a minimap panel between an open and a closed look by activating one of two containers.
 * Buttons feed the inherited Open, Close, Expand and Fold commands. A null data source hides both
 * containers, and each non-null source opens the panel. Disabling the component resets the
 * inherited image type to Small.
 */
using System;
using App.Presentation.Minimap;
using App.Presentation.Minimap.Input;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace App
{
    public class MonitorMinimapWrapper : App.Presentation.MinimapWrapper
    {
        [SerializeField] private GameObject openContainer;
        [SerializeField] private GameObject closeContainer;
        [SerializeField] private ScreenInput screenInput;
        [SerializeField] private Button expandButton;
        [SerializeField] private Button foldButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button openButton;
        /// <summary>
        /// Kept so the forwarding of screen clicks to the current source can be disposed when
        /// another source arrives.
        /// </summary>
        private IDisposable screenClick;

        private static IDisposable Bind(Button button, ReactiveCommand command)
        {
            return button.OnClickAsObservable().Subscribe(unit => command.Execute());
        }

        private void Start()
        {
            // The subscriptions Bind returns are discarded, so this class never disposes these
            // button bindings.
            Bind(openButton, Open);
            Bind(closeButton, Close);
            Bind(expandButton, Expand);
            Bind(foldButton, Fold);

            DataSource.Where(x => null == x).Subscribe(source =>
            {
                openContainer.SetActive(false);
                closeContainer.SetActive(false);
            });

            Open.Subscribe(unit =>
            {
                openContainer.SetActive(true);
                closeContainer.SetActive(false);
            });
            Close.Subscribe(unit =>
            {
                openContainer.SetActive(false);
                closeContainer.SetActive(true);
            });

            // Each non-null source routes screen clicks into its own Click command and opens the
            // view; a new source takes the screen clicks over from the earlier one.
            DataSource.Where(x => null != x).Subscribe(source =>
            {
                screenClick?.Dispose();
                screenClick = screenInput.Click.Subscribe(v2 => source.Click.Execute(v2));
                Open.Execute();
            });
        }

        private void OnDisable()
        {
            // Each disable sets the type back to Small, so a type set before disabling is not
            // kept.
            type = MinimapImageType.Small;
        }
    }
}
