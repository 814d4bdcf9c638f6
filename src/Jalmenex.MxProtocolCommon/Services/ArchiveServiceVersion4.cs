/*
 * Reads a device's event archive over Modbus and parses it into entries. The size of the index
 * file gives the number of archive files. These files are read one after another, each read
 * started from the previous one's continuation, and their bytes are appended to one shared list.
 * The whole buffer then goes to the injected parser, record by record. A TaskCompletionSource
 * carries the outcome across the chain of continuations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Globalization;
using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Archive;

namespace Jalmenex.MxProtocolCommon.Services
{
    public sealed class ArchiveServiceVersion4 : MxService, IMxArchiveService
    {
        private readonly IArchiveParser _parser;
        
        public ArchiveServiceVersion4(IModbusConnection connection, IArchiveParser parser) : base(connection)
        {
            _parser = parser ?? throw new ArgumentNullException(nameof(parser));
        }

#pragma warning disable CS0618 // Тип или член устарел
        public Task<IEnumerable<IArchiveEntry>> ReadArchive(IModbusMaster master, string password = "")
#pragma warning restore CS0618 // Тип или член устарел
        {
            // If reading faulted, t.Result rethrows, so the returned task faults with an
            // AggregateException around the original error. Parsing runs on the completing thread
            // where possible.
            return ReadArchiveAsync(master, password)
                .ContinueWith(t => ParseArchive(t.Result),
                              TaskContinuationOptions.ExecuteSynchronously);
        }

#pragma warning disable CS0612 // Тип или член устарел
        private Task<byte[]> ReadArchiveAsync(IModbusMaster master, string password = "")
#pragma warning restore CS0612 // Тип или член устарел
        {
            var resultArchive = new List<byte>();
            var taskSource = new TaskCompletionSource<byte[]>();

            _connection.ReadFile(master,
#pragma warning disable CS0618 // Тип или член устарел
                         ProtocolConstants.ArchiveIndexFileAddress,
#pragma warning restore CS0618 // Тип или член устарел
                         password).ContinueWith(t =>
                         {
                             // A failed index read fails the whole archive with its innermost
                             // exception.
                             if (t.Exception != null)
                             {
                                 taskSource.TrySetException(t.Exception.Flatten().GetBaseException());
                                 return;
                             }

                             // The file count is taken from the size of the index file; with none
                             // there is nothing to read.
                             var filesCount = ArchiveFilesCount(t.Result);
                             if (filesCount == 0)
                             {
                                 taskSource.TrySetResult(resultArchive.ToArray());
                                 return;
                             }
                             ReadArchivePart(master, filesCount, taskSource, resultArchive, password);
                         });

            return taskSource.Task;
        }

        /// <summary>
        /// Reads one file at ArchiveStartAddress plus currentFileIndex, then calls itself for the
        /// next file. Every step shares resultArchive and the completion source, so the reads must
        /// stay sequential.
        /// </summary>
        private void ReadArchivePart(
            IModbusMaster master,
            int filesCount,
            TaskCompletionSource<byte[]> taskCompletionSource,
            List<byte> resultArchive,
            string password = "",
            int currentFileIndex = 0
                                    )
        {            
            _connection.ReadFile(master,
#pragma warning disable CS0618 // Тип или член устарел
                                 (ushort)(ProtocolConstants.ArchiveStartAddress + currentFileIndex), password).ContinueWith(t =>
#pragma warning restore CS0618 // Тип или член устарел
                                 {
                                     if (t.IsFaulted)
                                     {
                                         var exception = t.Exception.Flatten().GetBaseException();

                                         // A Modbus slave exception skips only this file and
                                         // reading goes on; any other error ends the chain.
                                         if (!(exception is Modbus.SlaveException))
                                         {
                                             taskCompletionSource.TrySetException(exception);
                                             return;
                                         }
                                     }
                                     else
                                         resultArchive.AddRange(t.Result);

                                     // For example, with three files the reads use indexes 0, 1
                                     // and 2, at addresses 0x1000 to 0x1002, and then the task
                                     // completes with all the bytes.
                                     if (++currentFileIndex >= filesCount)
                                     {
                                         taskCompletionSource.TrySetResult(resultArchive.ToArray());
                                         return;
                                     }
                                     ReadArchivePart(master, filesCount, taskCompletionSource, resultArchive, password, currentFileIndex);
                                 }, TaskContinuationOptions.ExecuteSynchronously
                 );
        }

        private static int ArchiveFilesCount(byte[] indexFile)
        {
            // The index is counted in four-byte records, so a 12-byte index gives 3 files;
            // leftover bytes are ignored.
            return indexFile.Length / 4;
        }

        private IEnumerable<IArchiveEntry> ParseArchive(byte[] file)
        {
            var entries = new List<IArchiveEntry>();

            using (var stream = new MemoryStream(file))
            {
                // The parser decides where each record ends, and entries that CreateEntry rejects
                // are dropped.
                while(!_parser.IsEndOfData(stream))
                {
                    var entry = CreateEntry(_parser.ReadFields(stream));
                    if (entry != null) entries.Add(entry);
                }
            }
            return entries;
        }

        /// <summary>
        /// Expects the fields in this order: date, hex status, hex value and event code.
        /// </summary>
        private ArchiveEntry CreateEntry(object[] rawEntry)
        {
            var dateTime = (DateTime)rawEntry[0];
            // If the status is not valid hex, null is returned and the entry is left out.
            if (!int.TryParse(rawEntry[1].ToString(),
                NumberStyles.AllowHexSpecifier,
                CultureInfo.CurrentCulture, out var status))
                return null;

            // The hex value's bytes are reversed, so "0A1F" gives {0x1F, 0x0A}.
            var value = rawEntry[2].ToString().StringToByteArray().Reverse();
            var eventCode = rawEntry[3].ToString();
            // The status is stored as a decimal string, so hex "1A" becomes "26".
            return new ArchiveEntry(dateTime, status.ToString(), value, eventCode);
        }
    }
}
