using com.pelvevel.biz.indexing.datacontract;

namespace com.pelvevel.biz.indexing.schema
{
    /// <summary>
    /// Util class for features.
    /// Use it to construct set of features for fields in getSchemaObjects.
    /// </summary>
    public class FeatureUtil
    {
        /// <summary>
        /// It returns an enum <see cref="InternalFeatureList"/> combination of a unique key field.
        /// </summary>
        /// <returns>The <see cref="InternalFeatureList"/> for unique key fields</returns>
        public static InternalFeatureList GetUniqueKeyInternalFeature()
        {
            // The unique key uses a separate InternalFeatureList enum, so it cannot be OR-ed into
            // a FeatureList value; a key field needs both this and its FeatureList set.
            return InternalFeatureList.InternalAttribute1;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of a field to be searchable, facetable and should be shown in the result.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for required fields</returns>
        public static FeatureList GetRequiredField()
        {
            // Required is the only flag that sets this apart from GetNumericDefault,
            // GetNumericWithFacetAndStored and GetLocationType, which all return Searchable |
            // FacetOrExport | ShowInResults.
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.ShowInResults | FeatureList.Required;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of a guid type field.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for guid type fields</returns>
        public static FeatureList GetGuidType()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of a guid type multi-valued field.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for guid type multi-valued fields</returns>
        public static FeatureList GetGuidMVType()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.MultiValued;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of an UTC date type field.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for UTC date type fields</returns>
        public static FeatureList GetUtcRoundedDate()
        {
            // RoundedValue is the only flag that sets this date apart from GetUtcMilliSecDate and
            // GetUtcSecDate, which return the same FacetOrExport | ShowInResults value as each
            // other.
            return FeatureList.FacetOrExport | FeatureList.ShowInResults | FeatureList.RoundedValue;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of an UTC date type field
        /// which is faceted and can be shown in the results.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for UTC date type fields</returns>
        public static FeatureList GetUtcMilliSecDate()
        {
            return FeatureList.FacetOrExport | FeatureList.ShowInResults;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of an UTC date type field
        /// which is faceted and can be shown in the results.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for UTC date type fields</returns>
        public static FeatureList GetUtcSecDate()
        {
            return FeatureList.FacetOrExport | FeatureList.ShowInResults;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of a default Numeric type field,
        /// which is searchable, facetable and should be shown in the results.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for default Numeric type fields</returns>
        public static FeatureList GetNumericDefault()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.ShowInResults;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of a default Numeric type field,
        /// which is Multi Valued and is not Searchable and Sortable.
        /// </summary>
        /// <returns>The <see cref="FeatureList" /> for default Numeric type fields without search and sort</returns>
        public static FeatureList GetNumericDefaultMVWOSearchSort()
        {
            // MultiValued alone leaves the field out of search, facet, sort and results, so it is
            // only held in the index.
            return FeatureList.MultiValued;
        }

        /// <summary>
        /// Get numeric with rounded.
        /// </summary>
        /// <returns>Returns numeric with rounded.</returns>
        public static FeatureList GetNumericDefaultWithRounded()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.ShowInResults | FeatureList.RoundedValue;
        }

        /// <summary>
        /// Get numeric with facet and stored as True.
        /// </summary>
        /// <returns>Returns numeric with facet and stored field.</returns>
        public static FeatureList GetNumericWithFacetAndStored()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.ShowInResults;
        }

        /// <summary>
        /// Get numeric with In place update.
        /// </summary>
        /// <returns>Returns numeric with In place update feature.</returns>
        public static FeatureList GetNumericDefaultInPlaceUpdate()
        {
            // Despite the in-place update name, the only flag set is FacetOrExport; nothing here
            // marks the field as updatable.
            return FeatureList.FacetOrExport;
        }

        /// <summary>
        /// Get string field with doc values and stored field to true.
        /// </summary>
        /// <returns>Returns string field with doc values and stored field.</returns>
        public static FeatureList GetStringDocAStored()
        {
            return FeatureList.FacetOrExport | FeatureList.ShowInResults;
        }

        /// <summary>
        /// Get string feature which will set stored field to True.
        /// </summary>
        /// <returns>Returns with stored output feature.</returns>
        public static FeatureList GetStored()
        {
            return FeatureList.ShowInResults;
        }

        /// <summary>
        /// Get string field with doc values for efficient sorting and has default search capability along with partial search support.
        /// </summary>
        /// <returns>Returns string field with doc values and sortable.</returns>
        public static FeatureList GetStringWithDocPartialSortDefault()
        {
            // Without Searchable the field is matched through default search and partial search
            // only; FacetOrExport stays on because sorting uses its doc values.
            return FeatureList.FacetOrExport | FeatureList.Sorting | FeatureList.SearchByDefault | FeatureList.PartialSearch;
        }

        /// <summary>
        /// Get string field with doc values, multi valued field and partial search capability.
        /// </summary>
        /// <returns>Returns string field with doc values, multi valued field and partial search capability.</returns>
        public static FeatureList GetStringWithMVDocPartial()
        {
            return FeatureList.FacetOrExport | FeatureList.MultiValued | FeatureList.PartialSearch;
        }

        /// <summary>
        /// Get string field with doc values, multi valued field and partial search capability along with default search.
        /// </summary>
        /// <returns>Returns string field with doc values, multi valued field, partial search and default search capability.</returns>
        public static FeatureList GetStringWithMVDocPartialDefault()
        {
            return FeatureList.FacetOrExport | FeatureList.MultiValued | FeatureList.SearchByDefault | FeatureList.PartialSearch;
        }

        /// <summary>
        /// Get string field with doc values and partial search capability.
        /// </summary>
        /// <returns>Returns string field with doc values and partial search capability.</returns>
        public static FeatureList GetStringWithDocPartial()
        {
            return FeatureList.FacetOrExport | FeatureList.PartialSearch;
        }

        /// <summary>
        /// Get the default multi valued String feature including partial search and default search.
        /// </summary>
        /// <returns>Returns string with partial and default search.</returns>
        public static FeatureList GetStringDefaultMV()
        {
            // Compared with GetStringDefault, this adds MultiValued and drops Sorting, so the two
            // do not sort the same way.
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.MultiValued | FeatureList.ShowInResults | FeatureList.SearchByDefault | FeatureList.PartialSearch;
        }

        /// <summary>
        /// Get the String feature to be Multivalued and include partial search without default search and sort.
        /// </summary>
        /// <returns>Returns string mv field without default search.</returns>
        public static FeatureList GetStringMVWithoutDefaultSearchASort()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.MultiValued | FeatureList.ShowInResults | FeatureList.PartialSearch;
        }

        /// <summary>
        /// Get the String feature with sort and partial search, without default search and not multi valued.
        /// </summary>
        /// <returns>Returns sortable string field without default search.</returns>
        public static FeatureList GetStringSortWODefSearchAndMV()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.ShowInResults | FeatureList.Sorting | FeatureList.PartialSearch;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of a default string type field,
        /// which is searchable, facetable and should be shown in the results.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for default string type fields</returns>
        public static FeatureList GetStringDefault()
        {
            // This is the widest single-valued string set; the other string helpers drop flags
            // from this one, so removing a flag here does not change them.
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.ShowInResults | FeatureList.Sorting | FeatureList.SearchByDefault | FeatureList.PartialSearch;
        }

        /// <summary>
        /// It returns an enum <see cref="FeatureList"/> combination of a delimited string type field
        /// which supports querying.
        /// </summary>
        /// <returns>The <see cref="FeatureList"/> for a delimited string type fields
        /// which supports querying</returns>
        public static FeatureList GetPathStringType()
        {
            // PathToken with MultiValued treats a delimited path as several tokens, and
            // PartialSearch lets a query match part of a path; the set has no FacetOrExport or
            // ShowInResults, so the value can be queried but is neither faceted nor returned.
            return FeatureList.Searchable | FeatureList.MultiValued | FeatureList.PathToken | FeatureList.PartialSearch;
        }

        /// <summary>
        /// Get string feature for email display field.
        /// </summary>
        /// <returns>Return string fields for an email display.</returns>
        public static FeatureList GetStringForEmailDisplay()
        {
            // This combines Sorting with MultiValued, unlike the other sortable string sets, which
            // are single valued.
            return FeatureList.FacetOrExport | FeatureList.MultiValued | FeatureList.Sorting | FeatureList.SearchByDefault | FeatureList.PartialSearch;
        }

        /// <summary>
        /// Get string feature for email recipient list field.
        /// </summary>
        /// <returns>Return string fields for an email recipient list.</returns>
        public static FeatureList GetStringEmailRecipientListType()
        {
            // EmailRecipientToken splits a recipient list into separate values, so MultiValued
            // must stay with it; without ShowInResults the list is searchable but not returned.
            return FeatureList.Searchable | FeatureList.MultiValued | FeatureList.EmailRecipientToken;
        }

        /// <summary>
        /// Get string feature for email recipient list field along with default search.
        /// </summary>
        /// <returns>Return string fields with default search for an email recipient list.</returns>
        public static FeatureList GetStringEmailRecipientListTypeWithDefault()
        {
            return FeatureList.Searchable | FeatureList.MultiValued | FeatureList.SearchByDefault | FeatureList.EmailRecipientToken;
        }

        /// <summary>
        /// Get string feature for email recipient list field along with default search and stored property true.
        /// </summary>
        /// <returns>Return string fields with default search and stored field for an email recipient list.</returns>
        public static FeatureList GetStringEmailRecipientListTypeWithDefaultStored()
        {
            return FeatureList.Searchable | FeatureList.MultiValued | FeatureList.ShowInResults | FeatureList.SearchByDefault | FeatureList.EmailRecipientToken;
        }

        /// <summary>
        /// Get string feature for email recipient field.
        /// </summary>
        /// <returns>Return string field for an email recipient.</returns>
        public static FeatureList GetStringEmailRecipientType()
        {
            // This uses EmailRecipientField, not EmailRecipientToken, so it is a different flag
            // from the recipient list sets above; the two are not interchangeable.
            return FeatureList.Searchable | FeatureList.MultiValued | FeatureList.EmailRecipientField;
        }

        /// <summary>
        /// Get LongString feature.
        /// </summary>
        /// <returns>Returns Long String Searchable Feature.</returns>
        public static FeatureList GetLongString()
        {
            return FeatureList.Searchable | FeatureList.ShowInResults;
        }

        /// <summary>
        /// Lazy load long string def search.
        /// </summary>
        /// <returns>Returns long string field with default search.</returns>
        public static FeatureList GetLazyLongStringDefSearch()
        {
            // LazyLargeField is paired with ShowInResults in both lazy sets, since only a value
            // shown in results has anything to load lazily.
            return FeatureList.Searchable | FeatureList.ShowInResults | FeatureList.SearchByDefault | FeatureList.LazyLargeField;
        }

        /// <summary>
        /// Get the Long string Feature, where incoming data could be multi valued.
        /// </summary>
        /// <returns>Returns Multi valued long string.</returns>
        public static FeatureList GetLongStringType()
        {
            return FeatureList.Searchable | FeatureList.MultiValued;
        }

        /// <summary>
        /// Lazy load multi valued long string def search.
        /// </summary>
        /// <returns>Returns multi valued long string field with default search.</returns>
        public static FeatureList GetLazyLongStringDefSearchMV()
        {
            return FeatureList.Searchable | FeatureList.MultiValued | FeatureList.ShowInResults | FeatureList.SearchByDefault | FeatureList.LazyLargeField;
        }

        /// <summary>
        /// Return a combination of features for the location Type field.
        /// </summary>
        /// <returns>Output result features for location Type.</returns>
        public static FeatureList GetLocationType()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.ShowInResults;
        }

        /// <summary>
        /// Return a combination of features for a sortable string field without partial and default search.
        /// </summary>
        /// <returns>Output result features for a string field without partial and default search.</returns>
        public static FeatureList GetStringWithoutPartialAndDefaultSearch()
        {
            return FeatureList.Searchable | FeatureList.FacetOrExport | FeatureList.ShowInResults | FeatureList.Sorting;
        }

        /// <summary>
        /// Return the multi valued feature for Summary field.
        /// </summary>
        /// <returns>Output result with only multi valued.</returns>
        public static FeatureList GetStringMVWithoutSearchStored()
        {
            // This returns the same single flag as GetNumericDefaultMVWOSearchSort; changing one
            // does not change the other.
            return FeatureList.MultiValued;
        }

        /// <summary>
        /// Return a combination of features for the entity Type field.
        /// </summary>
        /// <returns>Entity features for string entity field.</returns>
        public static FeatureList GetStringEntityField()
        {
            // EntityField is only set here, and like the path and recipient sets it has no
            // FacetOrExport or ShowInResults.
            return FeatureList.Searchable | FeatureList.MultiValued | FeatureList.PartialSearch | FeatureList.EntityField;
        }
    }
}
