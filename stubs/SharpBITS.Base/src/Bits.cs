// Stand-in for SharpBITS.Base, the wrapper of the Windows Background Intelligent Transfer Service (BITS), which no
// registry serves and which needs the Windows service. A job downloads its files over HTTP(S) on a background thread
// into temporary files; Complete moves them to their local names, Cancel drops them. Jobs live as long as the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace SharpBits.Base
{
    public enum JobOwner { CurrentUser, AllUsers }

    public enum JobType { Download, Upload, UploadReply }

    public enum JobState { Queued, Connecting, Transferring, Suspended, Error, TransientError, Transferred, Acknowledged, Cancelled }

    [Flags]
    public enum NotificationFlags { JobTransferred = 1, JobErrorOccured = 2, NotificationDisabled = 4, JobModified = 8 }

    public enum ProxyUsage { Preconfig, NoProxy, Override, AutoDetect }

    public enum AuthenticationTarget { Server = 1, Proxy = 2 }

    public enum AuthenticationScheme { Basic = 1, Digest, Ntlm, Negotiate, Passport }

    public class BitsCredentials
    {
        public AuthenticationScheme AuthenticationScheme { get; set; }
        public AuthenticationTarget AuthenticationTarget { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class BitsError
    {
        public string ContextDescription { get; internal set; }
        public string Description { get; internal set; }
        public int ErrorCode { get; internal set; }
    }

    public class ProxySettings
    {
        public ProxyUsage ProxyUsage { get; set; }
        public string ProxyList { get; set; }
        public string ProxyBypassList { get; set; }
    }

    public class JobNotificationEventArgs : EventArgs
    {
    }

    public class JobErrorNotificationEventArgs : JobNotificationEventArgs
    {
        public BitsError Error { get; internal set; }
    }

    public class BitsJobs : Dictionary<Guid, BitsJob>
    {
    }

    public class BitsManager : IDisposable
    {
        internal static readonly List<BitsJob> AllJobs = new List<BitsJob>();

        public BitsJobs Jobs { get; private set; } = new BitsJobs();

        /// <summary>
        /// The owner argument is ignored and every job of this process is listed, unlike BITS,
        /// where CurrentUser lists only the calling user's jobs.
        /// </summary>
        public BitsJobs EnumJobs(JobOwner owner)
        {
            var jobs = new BitsJobs();
            lock (AllJobs)
            {
                foreach (BitsJob job in AllJobs) jobs[job.JobId] = job;
            }
            Jobs = jobs;
            return jobs;
        }

        /// <summary>
        /// The job type is ignored and every job downloads, unlike BITS, which creates an upload
        /// job for Upload and UploadReply.
        /// </summary>
        public BitsJob CreateJob(string displayName, JobType jobType)
        {
            var job = new BitsJob(displayName);
            lock (AllJobs) AllJobs.Add(job);
            return job;
        }

        public void Dispose()
        {
        }
    }

    public class BitsJob : IDisposable
    {
        private readonly List<KeyValuePair<string, string>> files = new List<KeyValuePair<string, string>>();
        private readonly List<BitsCredentials> credentials = new List<BitsCredentials>();
        private Thread transfer;

        internal BitsJob(string displayName)
        {
            DisplayName = displayName;
            JobId = Guid.NewGuid();
            State = JobState.Suspended;
        }

        public event EventHandler<JobNotificationEventArgs> OnJobTransferred;

        public event EventHandler<JobErrorNotificationEventArgs> OnJobError;

        public string DisplayName { get; }
        public Guid JobId { get; }
        public JobState State { get; private set; }
        public BitsError Error { get; private set; }
        public ProxySettings ProxySettings { get; } = new ProxySettings();
        public NotificationFlags NotificationFlags { get; set; }

        public void AddFile(string remoteName, string localName)
        {
            files.Add(new KeyValuePair<string, string>(remoteName, localName));
        }

        public void AddCredentials(BitsCredentials credentials)
        {
            this.credentials.Add(credentials);
        }

        public void Resume()
        {
            if (State != JobState.Suspended && State != JobState.Error && State != JobState.TransientError) return;
            State = JobState.Queued;
            transfer = new Thread(Transfer) { IsBackground = true };
            transfer.Start();
        }

        public void Complete()
        {
            foreach (var file in files)
            {
                if (File.Exists(file.Value)) File.Delete(file.Value);
                File.Move(TempName(file.Value), file.Value);
            }
            State = JobState.Acknowledged;
            Remove();
        }

        public void Cancel()
        {
            foreach (var file in files)
            {
                if (File.Exists(TempName(file.Value))) File.Delete(TempName(file.Value));
            }
            State = JobState.Cancelled;
            Remove();
        }

        public void Dispose()
        {
        }

        private static string TempName(string localName)
        {
            return localName + ".bitstmp";
        }

        private void Remove()
        {
            lock (BitsManager.AllJobs) BitsManager.AllJobs.Remove(this);
        }

        private void Transfer()
        {
            var current = string.Empty;
            try
            {
                State = JobState.Connecting;
                foreach (var file in files)
                {
                    current = file.Key;
                    using (var client = new WebClient())
                    {
                        // The authentication scheme is ignored in this stub, unlike BITS, which
                        // offers a credential only with the scheme it names.
                        BitsCredentials server = credentials.FirstOrDefault(c => c.AuthenticationTarget == AuthenticationTarget.Server && !string.IsNullOrEmpty(c.UserName));
                        if (server != null) client.Credentials = new NetworkCredential(server.UserName, server.Password);
                        if (ProxySettings.ProxyUsage == ProxyUsage.Override && !string.IsNullOrEmpty(ProxySettings.ProxyList))
                        {
                            var proxy = new WebProxy("http://" + ProxySettings.ProxyList);
                            BitsCredentials proxyUser = credentials.FirstOrDefault(c => c.AuthenticationTarget == AuthenticationTarget.Proxy);
                            if (proxyUser != null) proxy.Credentials = new NetworkCredential(proxyUser.UserName, proxyUser.Password);
                            client.Proxy = proxy;
                        }
                        State = JobState.Transferring;
                        client.DownloadFile(file.Key, TempName(file.Value));
                    }
                }
                State = JobState.Transferred;
                if ((NotificationFlags & NotificationFlags.JobTransferred) != 0) OnJobTransferred?.Invoke(this, new JobNotificationEventArgs());
            }
            catch (Exception ex)
            {
                var response = (ex as WebException)?.Response as HttpWebResponse;
                Error = new BitsError
                {
                    ContextDescription = "The error occurred while the remote file was being processed: " + current,
                    Description = ex.Message,
                    ErrorCode = response != null ? (int)response.StatusCode : ex.HResult,
                };
                State = response != null ? JobState.Error : JobState.TransientError;
                if ((NotificationFlags & NotificationFlags.JobErrorOccured) != 0) OnJobError?.Invoke(this, new JobErrorNotificationEventArgs { Error = Error });
            }
        }
    }
}
