using System;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Fms.Common.Api.Proxy.Poller;
using IXVEVO.Fms.Common.Diagnostic;
using IXVEVO.Fms.Common.Utility;


namespace IXVEVO.Fms.Connector.Ext.Poller
{
    /// <summary>
    /// This class caches the polling work so it can be exposed and dispatched as work from it becomes available.
    /// </summary>
    public class PollingWorkCache : IPollingWorkRepository
    {
        // Data fields.
        private readonly IDevicePollingStateRepository devicePollingStateRepository;
        private readonly IDevicePollingWorkRepository deviceWorkRepository;

        // Tracer.
        private static readonly ITracer Tracer = InstrumentationFactory.CreateTracer("PollingWorkCache", typeof(PollingWorkCache));

        /// <summary>
        /// Initializes a new instance of the <see cref="PollingWorkCache"/> class.
        /// </summary>
        /// <param name="devicePollingStateRepository">The polling state repository.</param>
        /// <param name="deviceWorkRepository">The polling work repository.</param>
        public PollingWorkCache(
            IDevicePollingStateRepository devicePollingStateRepository,
            IDevicePollingWorkRepository deviceWorkRepository)
        {
            Guard.ArgumentNotNull(devicePollingStateRepository, "pollingStateRepository");
            Guard.ArgumentNotNull(deviceWorkRepository, "deviceWorkRepository");
            this.devicePollingStateRepository = devicePollingStateRepository;
            this.deviceWorkRepository = deviceWorkRepository;
        }

        /// <summary>
        /// Asynchronously saves the specified polling instructions to the repository.
        /// </summary>
        /// <param name="pollingInstructions">
        /// The polling instructions to cache.
        /// </param>
        /// <param name="resetState">If true, the saved states will be forced to pending.</param>
        /// <returns>
        /// A task that can be awaited for completion of the save.
        /// </returns>
        public async Task SaveAsync(
            System.Collections.Generic.IEnumerable<PollingInstruction> pollingInstructions, bool resetState)
        {
            Tracer.DebugMsg("SaveAsync - saving the polling instructions.");

            await this.SavePollingWorkAsync(pollingInstructions, resetState);
        }

        private async Task SavePollingWorkAsync(System.Collections.Generic.IEnumerable<PollingInstruction> pollingInstructions, bool resetState)
        {
            // First, every state is marked untouched and all work is deleted. Saving states marks
            // them touched again, so DeleteUntouchedRecordsAsync later removes only the devices
            // missing from this batch.
            await this.devicePollingStateRepository.SetAllTouchedStatesAsync(false);
            await this.deviceWorkRepository.DeleteAllAsync();

            // Save the device polling instructions.
            if (pollingInstructions != null)
            {
                // Instructions of other types are skipped. A null collection still clears all work
                // and removes every state that was not touched.
                foreach (PollingInstruction pollingInstruction in pollingInstructions.Where(pi => pi.PollingInstructionType == PollingInstructionType.DevicePolling || pi.PollingInstructionType == PollingInstructionType.MultivendorDevicePolling))
                {
                    try
                    {
                        await this.SaveDevicePollingWorkItemAsync(pollingInstruction, resetState);
                    }
                    catch (ArgumentException ex)
                    {
                        // Log and ignore the invalid work instruction so the rest of the batch is saved.
                        Tracer.WarningMsg("SavePollingWorkAsync: invalid polling instruction was ignored. " + ex.Message);
                    }
                }
            }

            // Remove devices that have been deleted from the cache.
            await this.devicePollingStateRepository.DeleteUntouchedRecordsAsync();

            Tracer.DebugMsg("Finished saving polling work");
        }

        private async Task SaveDevicePollingWorkItemAsync(PollingInstruction pollingInstruction, bool resetState)
        {
            Guard.ArgumentNotNull(pollingInstruction, "pollingInstruction");
            // Throws on missing data; the caller logs it and skips this instruction.
            Guard.ArgumentNotNull(pollingInstruction.PollingData, "pollingInstruction.PollingData");

            if (pollingInstruction.PollingInstructionType == PollingInstructionType.MultivendorDevicePolling)
            {
                await this.SaveMultivendorDevicePollingWorkItem(pollingInstruction, resetState);
            }
            else
            {
                await this.SaveDevicePollingWorkItem(pollingInstruction, resetState);
            }
        }

        private async Task SaveDevicePollingWorkItem(PollingInstruction pollingInstruction, bool resetState)
        {
            var devicePollingData = GenericDeserializationUtility.DeserializeAs<DevicePollingData>(pollingInstruction.PollingData);
            if (devicePollingData == null)
            {
                // A null result from deserialization throws; the caller logs it and skips this instruction.
                throw new System.ArgumentException("Expected a device polling instruction.");
            }

            // Validate this here to prevent storing a polling instruction that is incorrect.
            if (devicePollingData.DeviceIds == null || !devicePollingData.DeviceIds.Any())
            {
                // Log and ignore the work instruction
                Tracer.WarningMsg(
                    "SaveDevicePollingWorkItemAsync: device list in polling instruction is either null or empty. DevicePollingWorkId={0}",
                    null,
                    devicePollingData.DevicePollingWorkId);
                // An empty device list stores no work and no states, so those states are removed
                // as untouched at the end of the save.
                return;
            }

            // Save devicePollingWork information and list of devices associated with that work.
            await this.deviceWorkRepository.SaveAsync(new DevicePollingWork(devicePollingData.DevicePollingWorkId, pollingInstruction.IntervalInSeconds, devicePollingData.ConfigItems, pollingInstruction.CorrelationData));

            foreach (var deviceId in devicePollingData.DeviceIds)
            {
                DevicePollingState state = new DevicePollingState(devicePollingData.DevicePollingWorkId, deviceId, pollingInstruction.IntervalInSeconds);
                // resetState is passed to the repository, which decides whether an existing state
                // is forced back to pending.
                await this.devicePollingStateRepository.SaveAsync(state, resetState);
            }
        }

        /// <summary>
        /// The returned id is not used by the only caller shown.
        /// </summary>
        private async Task<long?> SaveMultivendorDevicePollingWorkItem(PollingInstruction pollingInstruction, bool resetState)
        {
            var devicePollingData = GenericDeserializationUtility.DeserializeAs<MVDevicePollingData>(pollingInstruction.PollingData);
            if (devicePollingData == null)
            {
                throw new System.ArgumentException("Expected a device polling instruction.");
            }

            // Validate this here to prevent storing a polling instruction that is incorrect.
            if (devicePollingData.MVDevicePollingRequests == null || !devicePollingData.MVDevicePollingRequests.Any())
            {
                // Log and ignore the work instruction
                Tracer.WarningMsg("SaveMVDevicePollingWorkItemAsync: device list in polling instruction is either null or empty. ");
                return null;
            }

            // Save devicePollingWork information and list of devices associated with that work.
            await this.deviceWorkRepository.SaveAsync(new DevicePollingWork(devicePollingData.MVDevicePollingWorkId, pollingInstruction.IntervalInSeconds, devicePollingData.ConfigItems, pollingInstruction.CorrelationData, devicePollingData.MVDevicePollingRequests));

            foreach (var deviceRequest in devicePollingData.MVDevicePollingRequests)
            {
                DevicePollingState state = new DevicePollingState(devicePollingData.MVDevicePollingWorkId, deviceRequest.DeviceId, pollingInstruction.IntervalInSeconds);
                await this.devicePollingStateRepository.SaveAsync(state, resetState);
            }

            // Returns the saved work id, or null when the instruction was skipped.
            return devicePollingData.MVDevicePollingWorkId;
        }
    }
}
