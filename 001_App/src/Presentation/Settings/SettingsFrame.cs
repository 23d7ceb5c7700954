/*
 * Lets the user edit the language, azimuth use, teleport and teleport distance against the stored
 * Configuration, staging each change in a journal until Apply. Every control change goes through
 * Set, which keeps a value only while it differs from the configured one and drops it again once
 * it matches. The Apply/Discard container shows only while the journal is non-empty. Apply writes
 * each journaled entry into Configuration, saves, shows a toast asking to reopen, and always
 * raises Success. Discard and each enable reload the controls from Configuration and empty the
 * journal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using App.Di;
using App.Presentation.ModalComponent;
using App.Presentation.ToastComponent;
using Domain.Entities;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace App.Presentation.Settings
{
    public class SettingsFrame : ModalContent
    {
        [SerializeField]
        private TMP_Dropdown dropdown;

        [SerializeField]
        private Button apply;

        [SerializeField]
        private Button discard;

        [SerializeField]
        private Toggle useAzimuth;

        [SerializeField]
        private GameObject buttonsContainer;
        
        [SerializeField]
        private Toggle teleportToggle;

        [SerializeField]
        private TMP_InputField teleportDistance;

        public ReactiveCommand Success = new ReactiveCommand();
        public ReactiveCommand Close = new ReactiveCommand();


        /// <summary>
        /// Pending changes keyed by setting, holding the boxed new value; an entry exists only
        /// while it differs from the value in Configuration.
        /// </summary>
        private readonly Dictionary<Cfg, object> journal =
            new Dictionary<Cfg, object>();

        /// <summary>
        /// Reverse lookup in LangTable from display name to its key; First throws when no entry has
        /// that name, and a duplicated name resolves to the first match.
        /// </summary>
        private string GetLangIsoFromName(string langName)
        {
            return Localization.LangTable.First(pair => pair.Value == langName).Key;
        }

        void OnEnable()
        {
            SetAsInConfig();
        }

        private void SetAsInConfig()
        {
            // Picks the option whose display name maps to the configured language key and selects
            // its index; First throws if no option matches.
            dropdown.value = dropdown.options
                .IndexOf(dropdown.options.First(opt => GetLangIsoFromName(opt.text) == Configuration.Value<string>(Cfg.Lang)));
            useAzimuth.isOn = Configuration.Value<bool>(Cfg.UseAzimuth);
            teleportToggle.isOn = Configuration.Value<bool>(Cfg.Teleport);
            RefreshTeleportInputFieldActivity();
            teleportDistance.text = Configuration.Value<float>(Cfg.TeleportDistance).ToString(CultureInfo.InvariantCulture);
            // Setting the controls above can fire their change handlers, which call Set, so
            // clearing afterwards leaves a freshly loaded form with no pending changes.
            journal.Clear();
            RefreshButtonsVisibility();
        }

        private void RefreshTeleportInputFieldActivity()
        {
            teleportDistance.interactable = teleportToggle.isOn;
        }

        void Awake()
        {
            // Options follow LangTable order, so an option's text always maps back to a key
            // through GetLangIsoFromName.
            dropdown.options = Localization.LangTable
                .Select(s => new TMP_Dropdown.OptionData(s.Value)).ToList();
            dropdown.onValueChanged.AsObservable().Subscribe(index =>
            {
                var selected = dropdown.options[index].text;
                var iso = GetLangIsoFromName(selected);
                this.Set(Cfg.Lang, iso);
            });
            discard.OnClickAsObservable().Subscribe(unit => SetAsInConfig());
            apply.OnClickAsObservable().Subscribe(unit =>
            {
                // With nothing journaled, Apply skips the save and the toast but still raises
                // Success.
                if (journal.Count > 0)
                {
                    foreach (var pair in journal)
                    {
                        Configuration.Set(pair.Key, pair.Value);
                    }
                    journal.Clear();
                    // Saves once, after every journaled entry has been written.
                    Configuration.Save(new ProjectDependencyMonoInstaller.JsonConverter<Dictionary<Cfg, string>>());
                    new Toast { text = Localization.Localized(R.SettingsReopenToApply), durationInSeconds = Toast.Long }.Show();
                }
                Success.Execute();
            });
            
            useAzimuth.onValueChanged.AsObservable().Subscribe(value =>
            {
                this.Set(Cfg.UseAzimuth, value);
            });
            
            teleportToggle.onValueChanged.AsObservable().Subscribe(value =>
            {
                this.Set(Cfg.Teleport, value);
                RefreshTeleportInputFieldActivity();
            });
            
            teleportDistance.onEndEdit.AsObservable().Subscribe(value =>
            {
                // Text that is not an invariant-culture number goes back to the saved distance.
                if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var distance))
                {
                    // Example: "1,5" fails invariant parsing, so the field is reset to the stored
                    // distance, and Set then sees a value equal to Configuration and removes any
                    // staged distance.
                    distance = Configuration.Value<float>(Cfg.TeleportDistance);
                    teleportDistance.text = distance.ToString(CultureInfo.InvariantCulture);
                }
                this.Set(Cfg.TeleportDistance, distance);
            });
        }

        /// <summary>
        /// Compares with the configured value, not the last staged one: toggling useAzimuth from
        /// false to true adds an entry, toggling back removes it, and the buttons hide again.
        /// </summary>
        public void Set<T>(Cfg cfg, T value) where T : IEquatable<T>
        {
            if (journal.ContainsKey(cfg))
            {
                if (Configuration.Value<T>(cfg).Equals(value))
                {
                    journal.Remove(cfg);
                }
                else
                {
                    journal[cfg] = value;
                }
            }
            else
            {
                if (!Configuration.Value<T>(cfg).Equals(value))
                {
                    journal.Add(cfg, value);
                }
            }

            RefreshButtonsVisibility();
        }

        private void RefreshButtonsVisibility()
        {
            var changed = journal.Count > 0;
            buttonsContainer.SetActive(changed);
        }

        private void Start()
        {
            // Forwards the modal's close as this frame's Close command.
            modal.Close.Subscribe(unit => { Close.Execute(); });
            modal.SetTitle(Localization.Localized(R.SettingsTitle));
        }
    }
}
