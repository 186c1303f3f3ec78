using System;
using System.Security.Principal;
using IXVEVO.NordaVo.ManagementConsole.ExceptionAndLogging;

//namespace declaration
namespace IXVEVO.NordaVo.ManagementConsole.Client.Scheduler
{
    #region Scheduler
    /// <summary>
    /// This class is used for initializing Schedulers and scheduler's timer
    /// </summary>
    public sealed class Scheduler
    {
        #region Private Data Members

        /// <summary>
        /// Instance holder for this class
        /// </summary>
        private static volatile Scheduler instance;

        /// <summary>
        /// Every day check for updates
        /// </summary>
        private EverydayScheduler everydayscheduler;

        /// <summary>
        /// Used to lock to create instance
        /// </summary>
        private static object syncRootSchedulerInstance = new Object();
        #endregion
        
        #region Constructor

        /// <summary>
        /// Constructor for scheduler
        /// </summary>
        private Scheduler()
        {
            try
            { 
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Scheduler::Scheduler()");
               
               // Start the TaskChecker
               TaskChecker taskChecker = new TaskChecker();

               // Start the Server heartbeat
                Heartbeat heartBeat = new Heartbeat();
                
                // Start Every day scheduler
                this.everydayscheduler = new EverydayScheduler();
                
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Scheduler::Scheduler()");
            }
            catch (Exception exp)
            {
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Scheduler::Scheduler():Scheduler Constructor:" + exp.Message);
               // A failure stops the later parts from being created but still yields an instance,
               // and EverydaySchedulerInstance may then return null.
               NordaVoExceptionAndLogger.HandleException(exp, NordaVoExceptionPolicy.UIPolicy);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Instance holder for this class
        /// </summary>
        public static Scheduler SchedulerInstance
        {
            get
            {
                // Double-checked locking works here because the field is volatile, so a second
                // thread cannot see a partly built instance.
                if (instance == null)
                {
                    lock (syncRootSchedulerInstance)
                    {
                        // Checked again inside the lock so two threads racing past the first check
                        // build only one Scheduler.
                        if (instance == null)
                        {
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "Creating Scheduler Manager Instance");
                            instance = new Scheduler();
                            NordaVoExceptionAndLogger.Log(NordavoLogCategory.INFO, "Created Scheduler Manager Instance");
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Everyday check for update scheduler instance
        /// </summary>
        public EverydayScheduler EverydaySchedulerInstance
        {
            get
            {
                return this.everydayscheduler;
            }
        }
        #endregion

       #region private methods
       /// <summary>
       /// private method for checking whether user is administrator or not
       /// </summary>
       /// <returns>true if user is administrator else false</returns>
        private bool IsUserAdministrator()
        {
            try
            {
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "Begin::Scheduler:IsUserAdministrator()");
               bool isAdmin;
               try
               {
                  WindowsIdentity user = WindowsIdentity.GetCurrent();
                  WindowsPrincipal principal = new WindowsPrincipal(user);
                  isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                  NordaVoExceptionAndLogger.Log(NordavoLogCategory.DEBUG, "End::Scheduler:IsUserAdministrator()");
               }
               catch (UnauthorizedAccessException exp)
               {
                  NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Scheduler:IsUserAdministrator():UnauthorizedAccessException:" + exp.Message);
                  // Failure to read the current identity is treated as not an administrator
                  // instead of being raised.
                  isAdmin = false;
               }
               catch (Exception)
               {
                NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Scheduler:IsUserAdministrator()");
                  isAdmin = false;
               }
               return isAdmin;
            }
            catch (Exception exp)
            {
               NordaVoExceptionAndLogger.Log(NordavoLogCategory.ERROR, "Error::Scheduler:IsUserAdministrator():" + exp.Message);
                throw;
            }
        }
        #endregion
    }
    #endregion
}
