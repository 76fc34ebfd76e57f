namespace GALROREN.Ink
{
    //class used to convert sample time to stroke point timestamp
    public class StrokeTimer
    {
        //sample record is about every 7.5187 millisec
        private const double SAMPLE_FREQ = 7.5187;

        //stroke start time in miliseconds
        private static long m_strokeStartTime = 0;

        //keep track of previous stroke time to calculate sample time
        private static double m_previousTime = 0;

        //get current time of day in miliseconds (windows FileTime is the number of 100 
        // nanosecond intervals since January 1601, 00:00)
        public static long getCurrentTime() {
            // The constant is the count of 100 ns ticks from 1601 to 1970, so the result is
            // Unix-epoch milliseconds in local time.
            return (System.DateTime.Now.ToFileTime() - 116444736000000000) / 10000;
        }

        //convert sample time to millisecond
        public static long convertSampleTime(int sampleTime)
        {
            //time should have increased by approximately the sample record
            m_previousTime += SAMPLE_FREQ;

            // Resyncs only when the counter runs more than 10 ms ahead of the estimate; a counter
            // behind the estimate is ignored. With a gap of 10 to 30 ms the estimate moves a tenth
            // of the way, e.g. a 20 ms gap adds 2 ms.
            if ((sampleTime - m_previousTime) > 10) {
                //penup event was probably missed (ie. touch and lift off within sample frequency)
                if ((sampleTime - m_previousTime) <= 30) {
                    //adjust time slightly
                    m_previousTime += (sampleTime - m_previousTime)/10;
                }
                else {
                    //sampletime is off so set time to sampleTime in miliseconds
                    m_previousTime = sampleTime;
                }
            }

            //current time is previous time plus start stroke time
            return (long)m_previousTime + m_strokeStartTime;
        }

        //start tracking timestamp for stroke
        public static long startStroke() {
            // State is static, so all strokes share one timer and starting a stroke resets it.
            m_strokeStartTime = StrokeTimer.getCurrentTime();
            m_previousTime = 0;
            
            return m_strokeStartTime;
        }
    }
}
