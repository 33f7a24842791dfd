/*
 * Defines data-contract enums for schema field data types, field operations, and two Int64 flag
 * sets for field features.
 */
using System;
using System.Runtime.Serialization;
namespace com.pelvevel.biz.indexing.datacontract
{
    /// <summary>
    /// Values are explicit, from String 0 to Binary 10. Because EnumMember serializes by name,
    /// renaming a member changes the serialized form, while renumbering one changes the stored
    /// integers.
    /// </summary>
    [DataContract]
    public enum SchemaDataType
    {
        [EnumMember]
        String = 0,
        [EnumMember]
        LowerCaseString = 1,
        [EnumMember]
        LongString = 2,
        [EnumMember]
        Int = 3,
        [EnumMember]
        Long = 4,
        [EnumMember]
        Double = 5,
        [EnumMember]
        Float = 6,
        [EnumMember]
        UtcDate = 7,
        [EnumMember]
        Boolean = 8,
        [EnumMember]
        Location = 9,
        [EnumMember]
        Binary = 10
    }

    public enum FieldOperationType
    {
        NONE,
        ADD,
        UPDATE,
        DELETE,
        /// <summary>
        /// EDIT aliases UPDATE, so both equal 2 and compare equal.
        /// </summary>
        EDIT = UPDATE
    }

    #region enum

    #region DataContract
    /// <summary>
    /// One bit is defined, InternalAttribute1 = 0x1, and None is 0.
    /// </summary>
    [DataContract]
    [Flags]
    public enum InternalFeatureList : Int64
    {
        [EnumMember]
        None = 0x0,

        [EnumMember]
        InternalAttribute1 = 0x1
    }
    /// <summary>
    /// Each member is a distinct bit, so features combine with OR; for example, Searchable |
    /// Sorting | Required is 0x31. None is 0 and sets no feature.
    /// </summary>
    [DataContract]
    [Flags]
    public enum FeatureList : Int64
    {
        [EnumMember]
        None = 0x0,

        [EnumMember]
        Searchable = 0x1,

        [EnumMember]
        FacetOrExport = 0x2,

        [EnumMember]
        MultiValued = 0x4,

        [EnumMember]
        ShowInResults = 0x8,

        [EnumMember]
        Sorting = 0x10,

        [EnumMember]
        Required = 0x20,

        [EnumMember]
        SearchByDefault = 0x40,

        [EnumMember]
        RoundedValue = 0x80,

        [EnumMember]
        PathToken = 0x100,

        [EnumMember]
        PartialSearch = 0x200,

        [EnumMember]
        LazyLargeField = 0x400,

        [EnumMember]
        EmailRecipientToken = 0x800,

        [EnumMember]
        EmailRecipientField = 0x1000,

        [EnumMember]
        EntityField = 0x2000
    }
    #endregion
    #endregion
}
