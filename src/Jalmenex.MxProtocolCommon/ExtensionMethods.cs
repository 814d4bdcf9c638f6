/*
 * Helper extensions that turn hex text and Modbus register data into byte and ushort arrays, and
 * that wire task continuations into a TaskCompletionSource or a callback. The byte and register
 * helpers pad odd-length input with a trailing zero byte before they work in pairs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Jalmenex.MxProtocolCommon
{
    internal static class ExtensionMethods
    {
        /// <summary>
        /// Split drops empty pieces, so runs of separators collapse into one and leading or
        /// trailing separators vanish: "a,,b," with ',' and ";" gives "a;b".
        /// </summary>
        public static string ReplaceAll(this string s, char[] separators, string newVal)
        {
            return String.Join(newVal, s.Split(separators, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Expects an even-length hex string, where each even index starts a two-digit byte, so
        /// "0A1F" gives {0x0A, 0x1F}; with an odd length the last Substring throws.
        /// </summary>
        public static byte[] StringToByteArray(this string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Swaps each byte pair and pads odd input with a zero, so {1,2,3} becomes {2,1,0,3}. With
        /// an even length the caller's own array is swapped and returned.
        /// </summary>
        public static byte[] ModbusByteSwapping(this byte[] value)
        {
            // Если передаётся чётное число регистров, то ничего не делаем
            if (value.Length % 2 != 0)
            {
                var temp = value.ToList();
                temp.Add(0);
                value = temp.ToArray();
            }

            for (var i = 0; i < value.Length; i += 2)
            {
                var temp = value[i];
                value[i] = value[i + 1];
                value[i + 1] = temp;
            }

            return value;
        }

        public static ushort[] ToModbusUshorts(this byte[] value)
        {
            if (value.Length % 2 != 0)
                value = value.Concat(new byte[] { 0 }).ToArray();

            var result = new ushort[value.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                // Uses the machine's byte order, so on little-endian hardware the bytes
                // {0x01,0x02} give 0x0201.
                result[i] = BitConverter.ToUInt16(value, i * 2);
            }

            return result;
        }

        public static byte[] FromModbusUshorts(this ushort[] value)
        {
            var result = new byte[] { };
            for (var i = 0; i < value.Length; i++)
            {
                result = result.Concat(BitConverter.GetBytes(value[i])).ToArray();
            }
            
            return result;
        }

        /// <summary>
        /// The continuation runs only when the task faulted and passes on the innermost exception.
        /// The original task is returned, not the continuation.
        /// </summary>
        public static Task ContinueWithOnlyOnFaulted<T>(this Task task, TaskCompletionSource<T> taskCompletionSource)
        {
            task.ContinueWith(
                t => taskCompletionSource.TrySetException(t.Exception.Flatten().GetBaseException()),
                TaskContinuationOptions.NotOnRanToCompletion |
                TaskContinuationOptions.NotOnCanceled |
                TaskContinuationOptions.ExecuteSynchronously
                );
            return task;
        }

        /// <summary>
        /// Runs the callback unless the task faulted, inline on the completing thread where
        /// possible. The original task is returned.
        /// </summary>
        public static Task ContinueWithNotOnFaulted<TResult>(this Task<TResult> task, Action<TResult> callback)
        {
            task.ContinueWith(
                t => callback(t.Result),
                TaskContinuationOptions.NotOnFaulted |
                TaskContinuationOptions.ExecuteSynchronously
                );
            return task;
        }

        public static Task ContinueWithNotOnFaulted(this Task task, Action callback)
        {
            task.ContinueWith(
                t => callback(),
                TaskContinuationOptions.NotOnFaulted |
                TaskContinuationOptions.ExecuteSynchronously
                );
            return task;
        }

        /// <summary>
        /// Swaps neighbouring registers in place. Zero or one register is left alone, and any other
        /// odd count throws.
        /// </summary>
        private static void WordSwap(ushort[] registers)
        {
            if (registers.Length == 0 || registers.Length == 1)
                return;
            if (registers.Length % 2 != 0)
                throw new ArgumentException("The number of registers is not a multiple of 2");

            for (int i = 0; i < registers.Length; i+=2)
            {
                ushort temp = registers[i];
                registers[i] = registers[i + 1];
                registers[i + 1] = temp;
            }
        }
    }
}
