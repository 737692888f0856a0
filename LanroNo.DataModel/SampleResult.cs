/*
 * Accumulates detector and reference readings for one sample into running integer averages. After
 * Duration readings it raises SampleFinishingEvent with those averages. The constructor subscribes
 * a handler that marks the sample finished, and after that CountNewSet ignores further readings.
 */
namespace LanroNo.DataModel
{
    public delegate void SampleFinishingEventHandler(uint det, uint iRef);
    
    public class SampleResult
    {
        uint detAverage;
        uint refAverage;
        uint lamptemp;
        uint detectortemp;
        uint counter;

        public uint ConcentrationPPM { get; set; }
        public uint ChamberTemporature001K { get; set; }
        public string serialNumber;
        public string GasIndex { get; set; }
        public uint LampTemp 
        {
            get { return lamptemp; }
        }
        public uint DetectorTemp 
        {
            get { return detectortemp; }
        }

        public uint DetAverage { get { return detAverage; } }
        public uint RefAverage { get { return refAverage; } }
        /// <summary>
        /// Ratio scaled by 1e6, with the product taken in 64 bits; it throws when refAverage is 0.
        /// </summary>
        public uint BAverage { get { return (uint)(1000000UL * detAverage / refAverage); } }
        public uint Duration { get; set; }

        bool finished;

        public event SampleFinishingEventHandler SampleFinishingEvent;
        public bool IsFinished { get { return finished; } }

        public SampleResult(string serialNumber, string gasIndex,uint temporature001k, uint concentrationPPM)
        {
            finished = false;
            counter = 0;
            this.serialNumber = serialNumber;
            Duration = 15;
            ConcentrationPPM = concentrationPPM;
            ChamberTemporature001K = temporature001k;
            GasIndex = gasIndex;
            SampleFinishingEvent += delegate(uint det, uint iRef)
            {
                finished = true;
            };
        }

        /// <summary>
        /// Each average is updated as (avg * counter + x) / (counter + 1) in uint arithmetic,
        /// truncating at every step; e.g. readings 100 then 103 give 100, then 101. The
        /// temperatures keep only the latest reading.
        /// </summary>
        public void CountNewSet(uint det, uint refDet,uint detTemp, uint lampTemp)
        {
            if (!finished)
            {
                detAverage = (detAverage * counter + det) / (counter + 1);
                refAverage = (refAverage * counter + refDet) / (counter + 1);
                lamptemp = lampTemp;
                detectortemp = detTemp;
                counter++;

                // With the default Duration of 15, the event fires on the 15th reading; a Duration
                // of 0 finishes after the first reading.
                if (counter >= Duration)
                {
                    counter = 0;
                    SampleFinishingEvent(detAverage, refAverage);
                }
            }
        }
    }
}
