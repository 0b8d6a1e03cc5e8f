/*
 * Measures timeouts against DateTime.Now.Ticks, which count 100 ns units, so a microsecond
 * interval is stored as us × 10 ticks; for example, 250000 µs becomes 2,500,000 ticks, or 0.25 s.
 */
using System;
namespace VSMD
{
    class VsmdTimer
    {
        private long lastTick = -1;
        private long interval = -1;

        public VsmdTimer(long us)
        {
            interval = us * 10;
        }

        /// <summary>
        /// 启动计时器，计时超时时间（微秒）
        /// </summary>
        /// <param name="us"></param>
        public void start(long us)
        {
            this.interval = us * 10;
            this.restart();
        }

        /// <summary>
        /// 重启计数器（以当前时刻为启动时刻）
        /// </summary>
        public void restart()
        {
            this.lastTick = DateTime.Now.Ticks;
        }

        /// <summary>
        /// 这是一个阻塞方法，直到计时器超时后才恢复执行
        /// </summary>
        /// <param name="us"></param>
        public void wait(long us)
        {
            this.start(us);
            // Spins on the CPU without sleeping between checks.
            while (!isTimeout())
            {

            }
        }

        /// <summary>
        /// 终止计数器
        /// </summary>
        public void stop()
        {
            // A lastTick of -1 marks the timer as idle, and isTimeout stays false until start or
            // restart runs.
            lastTick = -1;
        }

        /// <summary>
        /// 判断计数是否超时
        /// </summary>
        public bool isTimeout()
        {
            bool flg = false;

            if (lastTick == -1)
            {
            }
            else
            {
                flg = DateTime.Now.Ticks > (this.interval + lastTick);
            }

            return flg;
        }
    }
}
