/*
 * Windows service host: starting it launches the upgrade controller's background attempt, and
 * stopping it cancels and briefly waits for that attempt. The controller gets this service as its
 * ServiceBase, so it can stop the service itself once the attempt ends.
 */
using System.ComponentModel;
using System.ServiceProcess;
using IXVEVO.Sda.Upgrade;
using SdaMinClient;

namespace SdaUpgradeService
{
    public class SdaUpgradeService : ServiceBase
    {
        private IContainer components;

        /// <summary>
        /// Uses the controller's log name, so service and controller lines look alike in the shared
        /// log.
        /// </summary>
        private readonly Tracer _tracer = new Tracer("SdaUpgradeController");

        public SdaUpgradeController SdaUpgradeController { get; set; }

        public SdaUpgradeService ()
        {
            InitializeComponent();

            SdaUpgradeController = new SdaUpgradeController(new SdaSoftwareLoader(new IXVEVO.Sda.Common.MsiVerifier()))
            {
                ServiceBase = this
            };
        }

        protected override void OnStart (string[] args)
        {
            _tracer.Info("SdaUpgradeController.OnStart: Starting Service");
            base.OnStart(args);

            // Returns right away; the work runs on a thread-pool task, so the start request is not
            // held up.
            SdaUpgradeController.OnStart();
        }

        protected override void OnStop ()
        {
            _tracer.Info("SdaUpgradeController.OnStop: Stopping Service");
            SdaUpgradeController.OnStop();
            base.OnStop();
        }

        protected override void Dispose (bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent ()
        {
            components = new Container();
            ServiceName = "Service1";
        }
    }
}
