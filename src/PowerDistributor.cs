/*
 * Shares reactor power among a ship's unpacked modules once per rendered frame and, while power
 * management mode is on, draws the result as power lines. Update collects unpacked reactor modules
 * as providers and unpacked modules with positive powerConsumed as consumers, then passes both to
 * DistributePower. It then shows or hides the line container and calls Visualize. DistributePower
 * hands out power one unit at a time and records each provider–consumer link in LastPower.
 * Visualize turns those links into PowerLine instances through SolretorUtil.RebuildUiList.
 * LastPower and LastPowerProduced are rebuilt from scratch on each run.
 */
using SOLRETOR.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace SOLRETOR 
{
    [RequireComponent(typeof(Ship))]
    public class PowerDistributor : MonoBehaviourExtended
    {
        public Transform powerLineContainer;
        public PowerLine powerLinePrefab;

        /// <summary>
        /// Each provider–consumer pair is recorded at most once; a null key marks a consumer that
        /// got no power and a null value marks a provider that fed nobody.
        /// </summary>
        public List<KeyValuePair<IPowerProvider, IPowerConsumer>> LastPower= new List<KeyValuePair<IPowerProvider, IPowerConsumer>>();

        /// <summary>
        /// Rendered frame in which the distribution last ran; -1 makes sure the first Update runs
        /// it.
        /// </summary>
        int lastFrameNumber= -1;

        /// <summary>
        /// Scratch lists passed to every PowerLine, so a provider or consumer marker is drawn only
        /// once even when it appears in several pairs.
        /// </summary>
        List<IPowerProvider> pList= new List<IPowerProvider>();
        List<IPowerConsumer> cList= new List<IPowerConsumer>();





        Ship Ship 
        { 
            get { return GetCachedComponent<Ship>(true, false); } 
        }

        public int LastPowerProduced {
            get;
            set;
        }

        private List<IPowerProvider> CollectPowerProviders() {
            var reactors= Ship.Modules.FindAll(m => m != null && m.type == ShipModule.Type.Reactor && !m.IsPacked);
            var provs= reactors.ConvertAll<IPowerProvider>(m => m.Reactor);
            return provs;
        }

        private List<IPowerConsumer> CollectPowerConsumers() {
            var consumers= Ship.Modules.FindAll(m => m != null && m.powerConsumed > 0 && !m.IsPacked);
            // Ascending powerPriority, so modules with lower values are served first and get power
            // before the providers run dry.
            consumers.Sort((ShipModule a, ShipModule b) => a.powerPriority.CompareTo(b.powerPriority));
            var cons= consumers.ConvertAll(m => (IPowerConsumer)m);
            return cons;
        }

        /// <summary>
        /// Providers are reset first; then each consumer in list order takes units one by one,
        /// nearest provider first. E.g. a consumer needing 3, with a near provider whose
        /// RequestOnePower succeeds twice and a farther one with spare units, gets 2 + 1 and yields
        /// two LastPower pairs.
        /// </summary>
        private void DistributePower(List<IPowerProvider> powerProviders, List<IPowerConsumer> powerConsumers) {
            LastPower.Clear();
            LastPowerProduced= 0;
            // Set once a full pass finds no provider able to give a unit and never reset, so every
            // later consumer gets nothing without the providers being asked again.
            bool noProducersAnymore= false;

            foreach (var pp in powerProviders) {
                pp.ResetPower();
            }

            foreach (var powerConsumer in powerConsumers) {
                powerConsumer.ResetPower();
                Vector2 pcPos= powerConsumer.Position;
                // Re-sorted for every consumer so that its own nearest provider is asked first.
                powerProviders.Sort((IPowerProvider a, IPowerProvider b) => 
                    Vector2.Distance(a.Position, pcPos).CompareTo( Vector2.Distance(b.Position, pcPos) ));

                int powerConsumed= powerConsumer.PowerConsumed;
                
                if (powerConsumer.RequestsPower) {
                    // Consumers with RequestsPower false are still reset but receive nothing.
                    while(powerConsumed > 0 && !noProducersAnymore) {
                        bool powerReceived= false;
                        // Stops after the first provider that gives a unit, so each pass of the
                        // while loop moves exactly one unit.
                        for (int i= 0; i < powerProviders.Count && !powerReceived; i++) {
                            IPowerProvider pp= powerProviders[i];
                            // assumes single threaded context - would need mutexes otherwise
                            if (pp.RequestOnePower()) {
                                powerConsumed--;
                                powerConsumer.GiveOnePower();
                                powerReceived= true;
                                LastPowerProduced++;
                                if (!LastPower.Exists(p => p.Key == pp && p.Value == powerConsumer)) { 
                                    LastPower.Add(new KeyValuePair<IPowerProvider, IPowerConsumer>(pp, powerConsumer));
                                }
                            }
                            
                        }
                        if (!powerReceived) {
                            noProducersAnymore= true;
                        }
                    }
                }

                // Unpowered consumers get a null-provider entry so they still show up in the
                // visualisation.
                if (powerConsumer.PowerGiven <= 0) {
                    LastPower.Add(new KeyValuePair<IPowerProvider, IPowerConsumer>(null, powerConsumer));
                } 
                // True only when the full PowerConsumed amount was delivered in this call; a
                // consumer that didn't request power stays unpowered unless that amount is zero.
                powerConsumer.IsPowered= powerConsumed == 0;
            }
            // Providers that fed no consumer get a pair with a null value so that they are still
            // drawn.
            foreach (var powerProvider in powerProviders) {
                if ( !LastPower.Exists(kv => kv.Key == powerProvider) ) {
                    LastPower.Add(new KeyValuePair<IPowerProvider, IPowerConsumer>(powerProvider, null));
                }
            }
        }


        private void Update() {
            // Keeps the distribution from running more than once per rendered frame.
            if (lastFrameNumber != Time.renderedFrameCount) {
                var providers= CollectPowerProviders();
                var consumers= CollectPowerConsumers();
                DistributePower(providers, consumers);

                bool pmView= PopupControls.PowerManagementMode;

                // Container visibility follows PowerManagementMode; SetActive is only called when
                // it actually changes.
                if (powerLineContainer.gameObject.activeSelf != pmView) {
                    powerLineContainer.gameObject.SetActive(pmView);
                }
                if (pmView) {
                    Visualize();
                }

                lastFrameNumber= Time.renderedFrameCount;
            }
        }

        private void Visualize() {
            // Cleared before the rebuild so each rebuild starts with no markers recorded as drawn.
            pList.Clear();
            cList.Clear();
            SolretorUtil.RebuildUiList<KeyValuePair<IPowerProvider, IPowerConsumer>, PowerLine>(powerLineContainer, powerLinePrefab, LastPower, (ui, item) => {
                ui.FillWithDataFrom(item, pList, cList);
            });
        }
    }
}
