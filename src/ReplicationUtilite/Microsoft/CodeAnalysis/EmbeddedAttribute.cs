namespace Microsoft.CodeAnalysis
{
    #if !MICROSOFT_CODEANALYSIS_EMBEDDEDATTRIBUTE_DEFINED
        #pragma warning disable CS0436 // Тип конфликтует с включенным в сборку типом. Компилятор принимает тип в исходном коде.

        using System;
        using System.Diagnostics;
        using System.Diagnostics.CodeAnalysis;
        using System.Runtime.CompilerServices;

        /// <summary>
        /// Indicates that the specified symbols should be emitted even if they are unreferenced within an assembly.
        /// </summary>
        /// <example>
        /// Using <see cref="EmbeddedAttribute"/>:
        /// <code>
        /// [EmbeddedAttribute]
        /// public class Sample 
        /// {
        ///     public void SampleMethod() {}
        /// }
        /// </code>
        /// After compilation, <c>Sample</c> type will look like this:
        /// <code>
        /// [CompilerGenerated, Embedded]
        /// public class Sample 
        /// {
        ///     public void SampleMethod() {}
        /// }
        /// </code>
        /// </example>
        [CompilerGenerated]
        [DebuggerNonUserCode]
        [Conditional("CODE_ANALYSIS")]
        [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
        [ExcludeFromCodeCoverage]
        internal sealed class EmbeddedAttribute : Attribute
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="EmbeddedAttribute"/> class.
            /// </summary>
            public EmbeddedAttribute()
            {
            }
        }
    #endif
}
