namespace Seltevik.Core.Annotations {
    /// <summary>
    ///     Indicates the condition parameter of the assertion method. The method itself should be
    ///     marked by <see cref="AssertionMethodAttribute" /> attribute. The mandatory argument of
    ///     the attribute is the assertion type.
    /// </summary>
    public enum AssertionConditionType {
        /// <summary>
        ///     Indicates that the marked parameter should be evaluated to true.
        /// </summary>
        /// <example><code>
        /// [AssertionMethod]
        /// [AssertionCondition(AssertionConditionType.IS_TRUE)]
        /// public static void ThrowIfFalse([AssertionCondition(AssertionConditionType.IS_TRUE)] bool arg) { … }
        /// </code></example>
        IS_TRUE = 0,
        
        /// <summary>
        ///     Indicates that the marked parameter should be evaluated to false.
        /// </summary>
        /// <example><code>
        /// [AssertionMethod]
        /// [AssertionCondition(AssertionConditionType.IS_FALSE)]
        /// public static void ThrowIfTrue([AssertionCondition(AssertionConditionType.IS_FALSE)] bool arg) { … }
        /// </code></example>
        IS_FALSE = 1,
        
        /// <summary>
        ///     Indicates that the marked parameter should be evaluated to null value.
        /// </summary>
        /// <example><code>
        /// [AssertionMethod]
        /// [AssertionCondition(AssertionConditionType.IS_NULL)]
        /// public static void ThrowIfNotNull([AssertionCondition(AssertionConditionType.IS_NULL)] object arg) { … }
        /// </code></example>
        IS_NULL = 2,
        
        /// <summary>
        ///     Indicates that the marked parameter should be evaluated to not null value.
        /// </summary>
        /// <example><code>
        /// [AssertionMethod]
        /// [AssertionCondition(AssertionConditionType.IS_NOT_NULL)]
        /// public static void ThrowIfNull([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object arg) { … }
        /// </code></example>
        IS_NOT_NULL = 3,
    }
    /// <summary>
    ///     Specifies the details of implicitly used symbol when it is marked
    ///     with <see cref="MeansImplicitUseAttribute" /> or <see cref="UsedImplicitlyAttribute" />.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags {
        /// <summary>Only entity marked with attribute considered used (implicitly by default).</summary>
        Default                                  = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Indicates implicit assignment or call.</summary>
        Access                                   = 1 << 0,
        /// <summary>Indicates implicit assignment to a member.</summary>
        Assign                                   = 1 << 1,
        /// <summary>Indicates implicit instantiation of a type with fixed constructor signature.</summary>
        /// <remarks>
        ///     That means any unused constructor parameters won't be reported as such.
        /// </remarks>
        InstantiatedWithFixedConstructorSignature = 1 << 2,
        /// <summary>Indicates implicit instantiation of a type.</summary>
        InstantiatedNoFixedConstructorSignature  = 1 << 3,
    }
    /// <summary>
    ///     Specifies what is considered to be used implicitly when marked
    ///     with <see cref="MeansImplicitUseAttribute" /> or <see cref="UsedImplicitlyAttribute" />.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags {
        /// <summary>Entity marked with attribute is considered used.</summary>
        Default = Itself,
        /// <summary>Entity marked with attribute is considered used.</summary>
        Itself = 1 << 0,
        /// <summary>Members of entity marked with attribute are considered used.</summary>
        Members = 1 << 1,
        /// <summary>Entity marked with attribute and all its members considered used.</summary>
        WithMembers = Itself | Members,
    }
    /// <summary>
    ///     Specify how the content of collection is accessed.
    /// </summary>
    [Flags]
    public enum CollectionAccessType {
        /// <summary>Element is never accessed.</summary>
        None                   = 0,
        /// <summary>Element content property is read.</summary>
        Read                   = 1 << 0,
        /// <summary>Element content property is changed.</summary>
        ModifyExistingContent  = 1 << 1,
        /// <summary>New element is assigned to element content property.</summary>
        /// <remarks>Content change doesn't affect collection itself.</remarks>
        UpdatedContent         = ModifyExistingContent | 1 << 2,
    }
}
