namespace Jalmenex.MxProtocolCommon
{
    /// <summary>
    /// Value types of the protocol (named in converter errors)
    /// </summary>
    public enum ProtocolValueTypes
    {
        Float
    }
}
