using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLRETOR
{
    /// <summary>
    /// Queues the tips the comchannel shows. The "Comchannel tip" FSM runs DequeueNextComtip in
    /// its first state, "State 1": it takes one tip at a time and sends the tip's event, whose
    /// states show the tip and lead back. Game notifications (low fuel, critical damage...) queue
    /// their tip once per game, only while tips are on in the settings.
    /// </summary>
    [RequireComponent(typeof(PlayMakerFSM))]
    public class ComchannelTip : MonoBehaviourExtended, IPrimaryLoadSave
    {
        public const string MAIN_STATE = "State 1";
        public const string CUSTOM_TIP_EVENT = "custom tip";

        [Serializable]
        public class Tip
        {
            public string fsmEvent;
            public string customText;
            public string customHelpPage;
        }

        public static ComchannelTip Instance { get; private set; }

        public Queue<Tip> queue = new Queue<Tip>();

        [SerializeField]
        bool isSaveable = true;
        [HideInInspector]
        public int savegamePrefabId;

        List<string> notified = new List<string>();
        bool disabled;
        GoLinker goLinker;

        public bool IsSaveable { get { return isSaveable; } }
        public int SavegamePrefabId { get { return savegamePrefabId; } }
        public int SavegameInstanceId { get; private set; }

        public PlayMakerFSM Fsm { get { return GetCachedComponent<PlayMakerFSM>(); } }

        /// <summary>
        /// True once every queued tip has been shown and clicked away.
        /// </summary>
        public bool IsInMainState { get { return queue.Count == 0 && Fsm.ActiveStateName == MAIN_STATE; } }

        [ContextMenu("Regen SavegamePrefabId")]
        void RegenSavegamePrefabId()
        {
            // Masking with int.MaxValue clears the sign bit, so the id is never negative.
            savegamePrefabId = name.GetHashCode() & int.MaxValue;
        }

        void Awake()
        {
            // Each instance takes the next counter value; Load may overwrite it with the saved id.
            SavegameInstanceId = SavegameManager.nextSavegameInstanceId++;
        }

        void OnEnable() { Instance = this; }
        void OnDisable() { Instance = null; }

        /// <summary>
        /// No tips at all for the rest of this game; the queue is dropped.
        /// </summary>
        public void Disable()
        {
            disabled = true;
            queue.Clear();
        }

        public void DoCustomTip(string text, string helpPage)
        {
            if (disabled)
                return;
            queue.Enqueue(new Tip { fsmEvent = CUSTOM_TIP_EVENT, customText = text, customHelpPage = helpPage });
        }

        /// <summary>
        /// The species is the event of its entry. Unless forced, an entry shows once per game and
        /// only with tips on.
        /// </summary>
        public void NotifyAboutEncounter(string species, bool forceOpen)
        {
            if (disabled || (!forceOpen && (!Settings.ShowTips || notified.Contains(species))))
                return;
            if (!notified.Contains(species))
                notified.Add(species);
            queue.Enqueue(new Tip { fsmEvent = species });
        }

        public void NotifyAboutLowFuel() { Notify("low fuel"); }
        public void NotifyAboutNoFuel() { Notify("no fuel"); }
        public void NotifyAboutNoOrganics() { Notify("no organics"); }
        public void NotifyAboutLowHealth() { Notify("low health"); }
        public void NotifyAboutCriticalDamage() { Notify("critical damage"); }
        public void NotifyAboutShipMaxHpDamage() { Notify("ship max hp damage"); }
        public void NotifyThatRepairsStopped() { Notify("repairs stopped"); }
        public void NotifyAboutEnemySelfDestruct() { Notify("enemy self destruct"); }
        public void NotifyThatEnemyAttemptsEscape() { Notify("enemy attempts escape"); }

        /// <summary>
        /// The enemy is gone: a queued escape tip is dropped and may come again in a later battle.
        /// </summary>
        public void CancelThatEnemyAttemptsEscape()
        {
            const string ev = "enemy attempts escape";
            var kept = new List<Tip>(queue);
            if (kept.RemoveAll(t => t.fsmEvent == ev) == 0)
                return;
            queue = new Queue<Tip>(kept);
            notified.Remove(ev);
        }

        void Notify(string fsmEvent)
        {
            if (disabled || !Settings.ShowTips || notified.Contains(fsmEvent))
                return;
            notified.Add(fsmEvent);
            queue.Enqueue(new Tip { fsmEvent = fsmEvent });
        }

        public bool Save(string filePrefix)
        {
            if (!IsSaveable)
                return false;
            using (var writer = SavegameManager.CreateWriter(filePrefix))
            {
                writer.Write(SavegameInstanceId, "id");
                writer.Write(disabled, "disabled");
                writer.Write(notified, "notified");
                var events = new List<string>();
                var texts = new List<string>();
                var pages = new List<string>();
                foreach (var tip in queue)
                {
                    events.Add(tip.fsmEvent);
                    texts.Add(tip.customText ?? string.Empty);
                    pages.Add(tip.customHelpPage ?? string.Empty);
                }
                writer.Write(events, "queue.events");
                writer.Write(texts, "queue.texts");
                writer.Write(pages, "queue.pages");
                SavegameManager.SaveFsm(writer, Fsm);
                SavegameManager.Save(filePrefix, writer, gameObject);
            }
            return true;
        }

        public void Load(string filePrefix)
        {
            using (var reader = SavegameManager.CreateReader(filePrefix))
            {
                SavegameInstanceId = reader.Read<int>("id");
                disabled = reader.Read<bool>("disabled");
                notified = reader.ReadList<string>("notified");
                var events = reader.ReadList<string>("queue.events");
                var texts = reader.ReadList<string>("queue.texts");
                var pages = reader.ReadList<string>("queue.pages");
                queue.Clear();
                for (int i = 0; i < events.Count; i++)
                    queue.Enqueue(new Tip { fsmEvent = events[i], customText = texts[i], customHelpPage = pages[i] });
                // FSM references are resolved in Link, once every object is loaded.
                goLinker = SavegameManager.LoadFsm(reader, Fsm);
                SavegameManager.LoadSecondaryComponents(reader, gameObject);
            }
        }

        public void Link()
        {
            SavegameManager.LinkSecondaryComponents(gameObject);
            SavegameManager.LinkFsm(goLinker, Fsm);
            goLinker = null;
        }
    }
}
