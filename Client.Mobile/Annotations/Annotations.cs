using System;

namespace Client.Mobile.Annotations
{
    /// <summary> JetBrains Annotations</summary>
    /// <seealso href="https://confluence.jetbrains.com/display/ReSharper/Understanding+Code+Inspection#UnderstandingCodeInspection-AboutCodeAnnotationAttribute" />
    /// <summary>
    ///     The [ImplicitUse] is one of the most important attributes to optimize calculation of dead
    ///     code inspection results. The dead code analysis is done using a graph of constant elements
    ///     in the code - types, methods and fields. The roots of the graph are entry points -
    ///     constants that are accessible from the external world by default.
    /// </summary>
    /// <seealso href="https://confluence.jetbrains.com/display/ReSharper/Code+Annotation+Attributes#CodeAnnotationAttributes-ImplicitUse" />
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines Access, Assign and fixed-signature instantiation, giving the value 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Applying it to a field, property or an event marks as used.</summary>
        Access = 1,

        /// <summary>Applying it to a field or a property makes its value to be always used.</summary>
        Assign = 2,

        /// <summary>
        ///     Applying it on a type with at least one implicitly used constructor marks the type as
        ///     instantiated and all type constructors as implicitly used.
        ///     <para>
        ///         If applied to a method, the return or out parameter type instances will be marked
        ///         as instantiated and constructors as implicitly used.
        ///     </para>
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        ///     Applying this kind on a type marks the type as instantiated and *all* its
        ///     constructors as implicitly used
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
    
    /// <summary> JetBrains Annotations</summary>
    /// <seealso href="https://confluence.jetbrains.com/display/ReSharper/Understanding+Code+Inspection#UnderstandingCodeInspection-AboutCodeAnnotationAttribute" />
    /// <summary>
    ///     The [ImplicitUse] is one of the most important attributes to optimize calculation of dead
    ///     code inspection results. The dead code analysis is done using a graph of constant elements
    ///     in the code - types, methods and fields. The roots of the graph are entry points -
    ///     constants that are accessible from the external world by default.
    /// </summary>
    /// <seealso href="https://confluence.jetbrains.com/display/ReSharper/Code+Annotation+Attributes#CodeAnnotationAttributes-ImplicitUse" />
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, giving the value 1.
        /// </summary>
        Default = Itself,
        Itself = 1,

        /// <summary>Members of entity marked with attribute are considered used.</summary>
        Members = 2,

        /// <summary>Entity marked with attribute and all its members considered used.</summary>
        WithMembers = Itself | Members
    }

    /// <summary>
    /// JetBrains-style flags describing how a method accesses a collection.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// UpdatedContent includes the ModifyExistingContent bit, giving the value 6, so a check
        /// for ModifyExistingContent also matches it.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
    
    /// <summary>
    /// JetBrains-style kinds of assertion condition; the numeric values are fixed.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the method is an assertion method, which will determine if the associated value is true (ex: Debug.Assert). 
        /// </summary>
        IS_TRUE = 0,

        /// <summary>
        /// Indicates that the method is an assertion method, which will determine if the associated value is false.
        /// </summary>
        IS_FALSE = 1,

        /// <summary>
        /// Indicates that the method is an assertion method, which will determine if the associated value is null (ex: Assert.IsNull). 
        /// </summary>
        IS_NULL = 2,

        /// <summary>
        /// Indicates that the method is an assertion method, which will determine if the associated value is not null (ex: Assert.IsNotNull). 
        /// </summary>
        IS_NOT_NULL = 3
    }

    /// <summary>
    ///     Indicates that the value of the marked element could never be <c>null</c>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
                    AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    ///     Indicates that the method is contained in a type that implements
    ///     <c>System.ComponentModel.INotifyPropertyChanged</c> and is used to notify that some
    ///     property value changed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
