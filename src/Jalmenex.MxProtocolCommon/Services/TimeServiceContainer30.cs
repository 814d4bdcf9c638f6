/*
 * Reads and sets a device clock held in Modbus registers at addresses given to the constructor,
 * with an optional time-zone register. GetTime reads the time and, when a zone is configured,
 * reads the zone next and shifts the UTC time into it. SetTime clears a trigger register twice,
 * writes the time as UTC, writes the zone, waits, and then sets the trigger to 1. Each step starts
 * only inside the continuation of the one before, and every result or fault is passed to a single
 * TaskCompletionSource whose task is returned. Byte sizes become register counts by halving, with
 * a minimum of one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.DataConverters;

namespace Jalmenex.MxProtocolCommon.Services
{
    public sealed class TimeServiceContainer30 : MxService, IMxTimeService
    {
        /// <summary>
        /// If either time-zone argument is null, the zone is neither read nor written. Sizes are in
        /// bytes and are halved to give register counts.
        /// </summary>
        public TimeServiceContainer30(IModbusConnection connection, ushort timeReadAddress,
            ushort timeWriteAddress, ushort? timeZoneAddress, ushort triggerAddress,
            int timeWriteValueSize, int timeReadValueSize, int? timeZoneValueSize) : base(connection)
        {
            _timeReadAddress = timeReadAddress;
            _timeWriteAddress = timeWriteAddress;
            _timeZoneAddress = timeZoneAddress;
            _triggerAddress = triggerAddress;
            _timeWriteValueSize = timeWriteValueSize;
            _timeReadValueSize = timeReadValueSize;
            _timeZoneValueSize = timeZoneValueSize;
        }

        public Task<IMxTime> GetTime(IModbusMaster master)
        {
            // The converter is sized in bytes by the read size, which can differ from the write
            // size.
            var dateTimeConverter = new DateTimeConverter(_timeReadValueSize);
            var taskSource = new TaskCompletionSource<IMxTime>();

            // A size of 0 or 1 still reads one register; a size of 4 reads 2.
            var timeValuesCount = _timeReadValueSize > 1 ? (ushort)(_timeReadValueSize / 2) : (ushort)1;

            var readTimeTask = _connection.ReadParameter(master, _timeReadAddress, timeValuesCount, dateTimeConverter);
            // This continuation runs only when the read faults, and it passes the innermost
            // exception to the caller. The success path is the separate NotOnFaulted continuation
            // below.
            readTimeTask.ContinueWith(t => taskSource.TrySetException(t.Exception.Flatten().GetBaseException()),
                                      TaskContinuationOptions.NotOnRanToCompletion |
                                      TaskContinuationOptions.NotOnCanceled |
                                      TaskContinuationOptions.ExecuteSynchronously);

            readTimeTask.ContinueWith(t =>
            {
                var time = t.Result;
                // Without a configured zone, the device time is returned as read, tagged as UTC.
                if (_timeZoneAddress == null || !_timeZoneValueSize.HasValue)
                {
                    taskSource.TrySetResult(new MxTime(time));
                    return;
                }

                var timeZoneConverter = new TimeZoneConverter(_timeZoneValueSize.Value);
                // This follows the same count rule as the time registers: 2 bytes give 1 register
                // and 6 give 3.
                ushort timeZoneValuesCount = _timeZoneValueSize > 1 ? (ushort)(_timeZoneValueSize / 2) : (ushort)1;
                
                var readTimeZoneTask = _connection.ReadParameter(master, _timeZoneAddress.Value, timeZoneValuesCount,
                                                                 timeZoneConverter);
                // The zone read reports its faults the same way the time read does.
                readTimeZoneTask.ContinueWith(t1 => taskSource.TrySetException(t1.Exception.Flatten().GetBaseException()),
                                              TaskContinuationOptions.NotOnRanToCompletion |
                                              TaskContinuationOptions.NotOnCanceled |
                                              TaskContinuationOptions.ExecuteSynchronously);
                readTimeZoneTask.ContinueWith(t1 =>
                {
                    var timeZone = t1.Result;
                    // The device stores UTC, and the result is shifted into the device's zone.
                    time = TimeZoneInfo.ConvertTimeFromUtc(time, timeZone);
                    // The returned value carries both the shifted time and the zone that was read.
                    taskSource.TrySetResult(new MxTime(time, timeZone));
                }, TaskContinuationOptions.NotOnFaulted |
                                                                                            TaskContinuationOptions.ExecuteSynchronously);

            },
                            TaskContinuationOptions.NotOnFaulted |
                            TaskContinuationOptions.ExecuteSynchronously);

            // The task completes only when one of the continuations above sets it.
            return taskSource.Task;
        }

#pragma warning disable CS0612 // Тип или член устарел
        /// <summary>
        /// Order: the trigger is cleared twice, then UTC time, then the zone are written. After a
        /// one-second pause the trigger is set to 1 so the device applies the values.
        /// </summary>
        public Task SetTime(IModbusMaster master, IMxTime time)
#pragma warning restore CS0612 // Тип или член устарел
        {
            // The bool result only marks completion; callers see the task as a plain Task.
            var taskSource = new TaskCompletionSource<bool>();
            var triggerConverter = new UnsignedConverter(1);
#pragma warning disable CS0612 // Тип или член устарел
            // Each write passes taskSource to ContinueWithOnlyOnFaulted and starts the next step
            // inside ContinueWithNotOnFaulted, which gives the nested order described in the
            // summary.
            _connection.WriteParameter(0ul, master, _triggerAddress, triggerConverter)
#pragma warning restore CS0612 // Тип или член устарел
                       .ContinueWithOnlyOnFaulted(taskSource)
                       .ContinueWithNotOnFaulted(() =>
#pragma warning disable CS0612 // Тип или член устарел
                                                 _connection.WriteParameter(0ul, master, _triggerAddress, triggerConverter).ContinueWithOnlyOnFaulted(taskSource)
#pragma warning restore CS0612 // Тип или член устарел
                                                 .ContinueWithNotOnFaulted(() =>
                                                 {
                                                     // Unspecified kind lets ConvertTimeToUtc treat the
                                                     // value as being in the given zone rather than by
                                                     // its own kind.
                                                     var timeToWrite = DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified);
                                                     // The write size is separate from the read size.
                                                     var dateTimeConverter = new DateTimeConverter(_timeWriteValueSize);

                                                     // Three seconds are added to cover the writes and
                                                     // the one-second pause before the trigger fires.
                                                     _connection.WriteParameter(TimeZoneInfo.ConvertTimeToUtc(timeToWrite.AddSeconds(3), time.TimeZoneOffset),
                                                                                master, _timeWriteAddress, dateTimeConverter)
                                                                .ContinueWithOnlyOnFaulted(taskSource)
                                                                .ContinueWithNotOnFaulted(() =>
                                                                {
                                                                    // The zone is written after the time. If no zone is
                                                                    // configured, this step finishes at once and the
                                                                    // chain moves straight on.
                                                                    WriteTimeZoneOffset(master, time).ContinueWithOnlyOnFaulted(taskSource)
                                                                                                     .ContinueWithNotOnFaulted(() =>
                                                                                                     {
                                                                                                         // This blocks the continuation thread for one second
                                                                                                         // before the trigger is set.
                                                                                                         Thread.Sleep(1000);
#pragma warning disable CS0612 // Тип или член устарел
                                                                                                         // Setting the trigger to 1 is the last write, and
                                                                                                         // completing the returned task depends on it.
                                                                                                         _connection.WriteParameter(1ul, master, _triggerAddress, triggerConverter).ContinueWithOnlyOnFaulted(taskSource)
#pragma warning restore CS0612 // Тип или член устарел
                                                                                                                    .ContinueWithNotOnFaulted(() => taskSource.SetResult(true));
                                                                                                     });
                                                                });
                                                 }));
            return taskSource.Task;
        }

        /// <summary>
        /// This writes the caller's zone to the zone register with a converter sized by the
        /// configured zone size.
        /// </summary>
        private Task WriteTimeZoneOffset(IModbusMaster master, IMxTime time)
        {
            // With no zone address or size there is nothing to write, so a completed task is returned.
            if (_timeZoneAddress == null || _timeZoneValueSize == null)
            {
                // A completed task keeps the calling chain the same whether or not a zone is
                // configured.
                var temp = new TaskCompletionSource<bool>();
                temp.SetResult(true);
                return temp.Task;
            }

            var timeZoneConverter = new TimeZoneConverter(_timeZoneValueSize.Value);
            timeZoneConverter.ConvertBack(time.TimeZoneOffset);

#pragma warning disable CS0612 // Тип или член устарел
            return _connection.WriteParameter(time.TimeZoneOffset, master, _timeZoneAddress.Value, timeZoneConverter);
#pragma warning restore CS0612 // Тип или член устарел
        }

        /// <summary>
        /// Addresses are register addresses. The zone address and zone size are nullable, and both
        /// GetTime and WriteTimeZoneOffset treat the zone as absent when either one is null.
        /// </summary>
        private readonly ushort _timeReadAddress;
        private readonly ushort _timeWriteAddress;
        private readonly ushort? _timeZoneAddress;
        private readonly ushort _triggerAddress;
        /// <summary>
        /// These sizes are in bytes and are halved to get register counts.
        /// </summary>
        private readonly int _timeWriteValueSize;
        private readonly int _timeReadValueSize;
        private readonly int? _timeZoneValueSize;
    }
}
