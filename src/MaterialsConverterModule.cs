/*
 * Converts one resource set into another on a timer while its ship module works. When idle and
 * working, it checks that the owner has room for the output, takes the input, and after
 * secondsPerConversion adds the output. Progress and the timer are saved and loaded by key, and
 * Link has nothing to resolve.
 */
using UnityEngine;

namespace SOLRETOR
{
    [RequireComponent(typeof(ShipModule))]
    public class MaterialsConverterModule : MonoBehaviourExtended, IHasModule, ILoadSave
    {
        public ResourceValueGroup consume;
        public ResourceValueGroup produce;
        [Localized]
        public string resourceConsumptionReason = "started conversion";
        [Localized]
        public string resourceProductionReason = "finished conversion";

        public float secondsPerConversion = 60f;
        float timer = 0f;

        public ShipModule Module
        {
            get
            {
                return GetCachedComponent<ShipModule>();
            }
        }

        /// <summary>
        /// Free space is checked before consuming, so input is not spent when the output cannot
        /// fit. A false return leaves the module idle, and it retries on the next frame.
        /// </summary>
        bool TryStartProduction()
        {
            var pd = PerFrameCache.FindPlayerData(Module.Ownership.GetOwner());

            if (!produce.CheckHasEnoughFreeSpace(pd, 1f))
            {
                return false;
            }

            if (!consume.ConsumeFrom(pd, 1f, resourceConsumptionReason))
            {
                return false;
            }
            ConversionInProgress = true;
            timer = 0f;
            return true;
        }

        void CompleteConversion()
        {
            ConversionInProgress = false;
            var pd = PerFrameCache.FindPlayerData(Module.Ownership.GetOwner());
            produce.ProduceTo(pd, 1f, resourceProductionReason);
        }

        public bool ConversionInProgress
        {
            get;
            protected set;
        }

        void Update()
        {
            // Only the start of a conversion needs the module to be working; once started, the
            // conversion finishes even if the module stops.
            if (!ConversionInProgress && Module.IsWorking)
            {
                TryStartProduction();
            }

            if (ConversionInProgress)
            {
                // The check runs before deltaTime is added. With 60 seconds, completion happens on
                // the first frame after the timer has reached 60.
                if (timer >= secondsPerConversion)
                {
                    CompleteConversion();
                    ConversionInProgress = false;
                }

                timer += Time.deltaTime;
            }
        }

        public void Save(ES2Writer w)
        {
            w.Write(ConversionInProgress, "MaterialsConverterModule.conversionInProgress");
            w.Write(timer, "MaterialsConverterModule.timer");
        }

        public void Load(ES2Reader r)
        {
            // Restoring the timer lets a saved conversion resume partway instead of starting over.
            ConversionInProgress = r.Read<bool>("MaterialsConverterModule.conversionInProgress");
            timer = r.Read<float>("MaterialsConverterModule.timer");
        }

        public void Link()
        {

        }
    }
}
