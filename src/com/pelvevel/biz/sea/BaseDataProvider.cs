/*
 * Turns rows from a SQL data reader into name-to-value maps and queues them for consumers. A
 * subclass supplies executeSP to produce the reader. processDataRowFromReader reads every row into
 * a SqlDataRow, splitting the values of fields marked multivalued in CVSchemaFields into string
 * lists. Each row is added to sqlDataRowQueue, a BlockingCollection that another thread can take
 * from while reading continues.
 */
using com.pelvevel.biz.@base;
using DM2ContentIndexingMsg;
using DM2WebDB;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace com.pelvevel.biz.com.pelvevel.biz.sea
{
    /// <summary>
    /// One result row, keyed by column name.
    /// </summary>
    public class SqlDataRow
    {
        public Dictionary<string, object> dataRow { get; set; }
    }

    public abstract class BaseDataProvider :  ISqlDataProvider
    {
        public DataProviderTypeEnum DataProviderType;
        public int DataSourceId { get ; set; }
        public List<CVSchemaField> CVSchemaFields { get ; set ; }

        char _multiValuedStringSeperator = ',';

        /// <summary>
        /// Rows are added as they are read, so a consumer taking from it sees them in read order.
        /// </summary>
        public BlockingCollection<SqlDataRow> sqlDataRowQueue = new BlockingCollection<SqlDataRow>();
        public char MultiValuedFieldSeperator { get => _multiValuedStringSeperator; set => _multiValuedStringSeperator = value; }

        /// <summary>
        /// Builds a new field-name-to-multivalued map from CVSchemaFields on every access, and
        /// returns null when no schema is set; a field name listed twice makes Add throw.
        /// </summary>
        Dictionary<string, bool> SolrFieldToMVReference
        {
            get
            {
                Dictionary<string, bool> result = null;
                if (CVSchemaFields != null)
                {
                    result = new Dictionary<string, bool>(CVSchemaFields.Count);
                    foreach (var item in CVSchemaFields)
                    {
                        result.Add(item.fieldName,item.multiValued);
                    }
                }
                return result;
            }                          
        }

        public abstract CvSqlDataReader executeSP(string dbConnectionString);        

        public void processDataRowFromReader(CvSqlDataReader cvSqlDataReader)
        {
            try
            {
                if (cvSqlDataReader != null)
                {


                    // The reader is disposed when the loop ends or fails.
                    using (cvSqlDataReader)
                    {
                        while (cvSqlDataReader.Reader.Read())
                        {
                            SqlDataRow row = new SqlDataRow();                            
                            // Duplicate column names in one row make ToDictionary throw, which
                            // ends processing through the catch below.
                            row.dataRow = Enumerable.Range(0, cvSqlDataReader.Reader.FieldCount)
                                   .ToDictionary(i => cvSqlDataReader.Reader.GetName(i), i =>
                                   {
                                       var fieldName = cvSqlDataReader.Reader.GetName(i);
                                       var fieldValue =  cvSqlDataReader.Reader.GetValue(i);
                                       if(SolrFieldToMVReference != null)
                                        {
                                            bool isMultivalued = false;
                                            // Columns absent from the schema leave isMultivalued
                                            // false and keep their raw value.
                                            SolrFieldToMVReference.TryGetValue(fieldName, out isMultivalued);

                                            if (isMultivalued)
                                            {
                                                // A multivalued value is converted to text and split
                                                // on MultiValuedFieldSeperator, so "a,b,c" with the
                                                // default comma becomes a list of a, b and c.
                                                return fieldValue.ToString().Split(MultiValuedFieldSeperator)
                                               .ToList();
                                            }
                                        }
                                       return fieldValue;
                                   });

                            sqlDataRowQueue.Add(row);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DM2WebLib.Utils.LogUtil.getLogger().logException("BaseDataProvider::processDataRowFromReader", e);
                // Any failure is logged and rethrown wrapped; rows queued before it stay in the
                // queue.
                throw new Exception("Unable to process data reader.", e);
            }
        }

        /// <summary>
        /// The default does nothing and reports false; subclasses that can post data override it.
        /// </summary>
        internal virtual bool POSTDataString(string postBody, string contentType, bool commit = false)
        {
            return false;
        }

    }
}
