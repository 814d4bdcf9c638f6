/*
 * Wraps an IModbusMaster so that every read and write goes to the one slave address given at
 * construction. It turns register words into byte arrays, and through a converter into typed
 * values. Each read starts the master's async call and attaches a synchronous continuation, which
 * passes the result, the exception or the cancellation into a TaskCompletionSource through
 * HandleTaskResult. File transfers pass through Decrypt or Encrypt. These leave the data unchanged
 * when the password is null and otherwise need the crypter.
 */
using Modbus.Device;
using Modbus.Extensions.Enron;
using Jalmenex.MxProtocolCommon.Cryptography;
using Jalmenex.MxProtocolCommon.DataConverters;
using System.Security.Cryptography;

namespace Jalmenex.MxProtocolCommon.Connections;

public class ModbusConnection : IModbusConnection
{
    private readonly byte _slaveAddress;
    /// <summary>
    /// May be null, but only while no file password is given; with a password, Decrypt and Encrypt
    /// throw InvalidOperationException.
    /// </summary>
    private readonly ICrypter _crypter;

    public ModbusConnection(byte slaveAddress, ICrypter crypter)
    {
        _slaveAddress = slaveAddress;
        _crypter = crypter;
    }

    /// <summary>
    /// With a password, the file is decrypted before the task completes, so a decryption or CRC
    /// failure faults the returned task instead of throwing here.
    /// </summary>
    public Task<byte[]> ReadFile(IModbusMaster master, ushort register, string password = null, CancellationToken token = default)
    {
        var taskSource = new TaskCompletionSource<byte[]>();
        master.ReadFileRecordAsync(_slaveAddress, register, token).ContinueWith(t =>
        {
            // Reading t.Result rethrows the master's failure wrapped in an AggregateException,
            // which HandleTaskResult then unwraps.
            HandleTaskResult(() => Decrypt(t.Result, password), taskSource);
        }, TaskContinuationOptions.ExecuteSynchronously);
        return taskSource.Task;
    }

    public Task<byte[]> ReadParameter(IModbusMaster master, ushort register, ushort dataLength, CancellationToken token = default)
    {
        var taskSource = new TaskCompletionSource<byte[]>();
        master.ReadHoldingRegistersAsync(_slaveAddress, register, dataLength).ContinueWith(t =>
        {
            HandleTaskResult(() => t.Result.FromModbusUshorts(), taskSource);
        }, TaskContinuationOptions.ExecuteSynchronously);
        return taskSource.Task;
    }

    public Task<T> ReadParameter<T>(IModbusMaster master, ushort register, ushort dataLength, 
                                    IModbusValueConverter<T> converter, 
                                    CancellationToken token = default)
    {
        var taskSource = new TaskCompletionSource<T>();
        master.ReadHoldingRegistersAsync(_slaveAddress, register, dataLength).ContinueWith(t =>
        {
            // The converter runs inside the continuation, so its exceptions, such as a range
            // check, fault the returned task.
            HandleTaskResult(() => converter.Convert(t.Result.FromModbusUshorts()), taskSource);
        }, TaskContinuationOptions.ExecuteSynchronously);
        return taskSource.Task;
    }

    public Task WriteFile(byte[] file, IModbusMaster master, ushort register, string password = null, CancellationToken token = default, Action<int> progressReporter = null)
    {
        // Encryption runs synchronously before any I/O, so crypter errors throw from this call
        // instead of faulting a task.
        var fileToWrite = Encrypt(file, password);
        // The encrypted path needs master to be a concrete ModbusMaster; any other IModbusMaster
        // implementation makes this cast throw InvalidCastException.
        if (password != null)
            return ((ModbusMaster)master).WriteCryptedFileAsync(_slaveAddress, register, fileToWrite, token, progressReporter);
        return master.WriteFileRecordAsync(_slaveAddress, register, fileToWrite, token, progressReporter);
    }

    public Task WriteParameter(byte[] data, IModbusMaster master, ushort register, CancellationToken token = default)
    {
        return master.WriteMultipleRegistersAsync(_slaveAddress, register, data.ToModbusUshorts());
    }

    public Task WriteParameter<T>(T data, IModbusMaster master, ushort register, 
                                  IModbusValueConverter<T> converter, 
                                  CancellationToken token = default)
    {
        var dataToWrite = converter.ConvertBack(data).ToModbusUshorts();
        return master.WriteMultipleRegistersAsync(_slaveAddress, register, dataToWrite);
    }

    /// <summary>
    /// Completes taskSource from getResult. A value becomes the result. An AggregateException with
    /// a TaskCanceledException anywhere in its tree marks the task canceled, and other aggregates
    /// fault it with their base exception. Any other exception faults it unchanged. The Try setters
    /// do not throw if the source is already completed.
    /// </summary>
    private static void HandleTaskResult<T>(Func<T> getResult, TaskCompletionSource<T> taskSource)
    {
        try
        {
            taskSource.TrySetResult(getResult());
        }
        catch (AggregateException exc)
        {
            // Flatten is needed because the failure can arrive nested in several
            // AggregateException layers.
            if (exc.Flatten().InnerExceptions.Any(item => item is TaskCanceledException))
            {
                taskSource.TrySetCanceled();
            }
            else
            {
                taskSource.TrySetException(exc.Flatten().GetBaseException());
            }
        }
        catch (Exception exc)
        {
            taskSource.TrySetException(exc);
        }
    }

    private byte[] Decrypt(byte[] encryptedData, string password)
    {
        if (password == null)
            return encryptedData;

        if (_crypter == null)
            throw new InvalidOperationException(nameof(_crypter));
        return _crypter.Decrypt(encryptedData, password, PaddingMode.None);
    }

    private byte[] Encrypt(byte[] plainData, string password)
    {
        if (password is null)
            return plainData;

        if (_crypter is null)
            throw new InvalidOperationException(nameof(_crypter));
        return _crypter.Encrypt(plainData, password, PaddingMode.None);
    }
}
