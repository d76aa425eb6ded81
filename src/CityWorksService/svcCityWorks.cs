/*
 * Hosts the Windows service. OnStart opens the log, resets the WorkProc timers and starts a
 * repeating 5-second timer, and each tick passes that log to WorkProc.DoWork. The first tick after
 * each start also calls RetrieveYardUsers. OnStop sets Stopped and disables the timer, and the
 * tick's finally block reads Stopped, so a tick still running during a stop does not turn the
 * timer back on.
 */
using System;
using System.ServiceProcess;
using System.Timers;

namespace CityWorksService
{
    public class svcCityWorks : ServiceBase
    {
        private System.ComponentModel.IContainer components;
        System.Timers.Timer mainTimer = new System.Timers.Timer();
        NorleRio.MessLog messLog;
        WorkProc worker = new WorkProc();
        /// <summary>
        /// Cleared only after RetrieveYardUsers returns, so if that call throws it is retried on
        /// the next tick.
        /// </summary>
        bool NeedYards = true;
        bool Stopped = false;

        public svcCityWorks()
        {
            InitializeComponent();

            mainTimer.Elapsed += new ElapsedEventHandler(mainTimer_Tick);
        }

        protected override void OnStart(string[] args)
        {
            NeedYards = true;
            Stopped = false;
            // A new log is opened on every start and is passed to the worker on each tick.
            messLog = new NorleRio.MessLog("log\\CityWorksService.log", true, true, true);
            worker.ResetTimers();

            mainTimer.Interval = (double)5000;
            mainTimer.AutoReset = true;
            mainTimer.Enabled = true;
            messLog.Flush("Starting CityWorks Service");
        }

        protected override void OnStop()
        {
            Stopped = true;
            mainTimer.Enabled = false;
            messLog.Flush("CityWorks Service Stopped");
        }

        private void mainTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped during the work so ticks never overlap; finally restarts it
            // even after an exception, unless the service was stopped meanwhile.
            mainTimer.Enabled = false;
            try
            {
                if (NeedYards)
                {
                    worker.RetrieveYardUsers(messLog);
                    NeedYards = false;
                }
                worker.DoWork(messLog);
            }
            catch (Exception ex)
            {
                messLog.Flush("Timer exception:" + ex.Message);
            }
            finally
            {
                mainTimer.Enabled = !Stopped;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
