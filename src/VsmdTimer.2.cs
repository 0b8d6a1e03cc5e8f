using System;

namespace VSMD
{
    /// <summary>
    /// Countdown in units of 10 ticks, or 1 µs; for example 5000000 is 5 s.
    /// </summary>
    class VsmdTimer
    {
        private long nowTime = 0;
        private long m_valueTime = 0;
        private long m_resTime = 0;
        private bool isStopped = true;

        public VsmdTimer(long setting_time)
        {
            m_valueTime = setting_time * 10;
        }


        public void start(long setting_time)
        {
            isStopped = false;
            m_valueTime = setting_time * 10;
            m_resTime = m_valueTime;
        }

        public void restart()
        {
            isStopped = false;
            m_resTime = m_valueTime;
        }

        public void restart(long setting_time)
        {
            isStopped = false;
            m_valueTime = setting_time * 10;
            m_resTime = m_valueTime;
        }

        public void stop()
        {
            isStopped = true;
        }

        /// <summary>
        /// Signals timeout when the time left in the current period, now modulo the period, drops
        /// under TIMEOUT_REMAIN; it stops itself after it fires once.
        /// </summary>
        public bool isTimeout()
        {
            nowTime = DateTime.Now.Ticks;
            if(!isStopped){
                m_resTime = m_valueTime - (nowTime % m_valueTime);
                if (m_resTime < VsmdConstants.TIMEOUT_REMAIN)
                {
                    isStopped = true;
                    return true;
                }
            }
            return false;
        }
    }
}
