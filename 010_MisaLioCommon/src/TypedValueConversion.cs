namespace MisaLio.Common {

    /// <summary>
    /// Used to determine the type checking behavior when updating a typed variable's value
    /// passed as a base Object type.
    /// </summary>
    public enum TypedValueConversion {
        /// <summary>
        /// Only accept a value as an update value if it matches the Type property of the typed variable.
        /// </summary>
        Strict,
        /// <summary>
        /// Use the available storage field to determine the type of the update value.
        /// If a value is a boolean, double or String it will match a typed variable with the
        /// Boolean, Number or String subclass respectively.
        /// </summary>
        StorageAware,
        /// <summary>
        /// Use various heuristics to determine the best match for the typed variable based on the actual value type.
        /// </summary>
        Optimistic
    }
}
