/*
 * Reads the search parameter definitions from the database and builds a SearchParameter for each
 * row. Each holds an id, a name, the possible values split on the row's separator character and
 * one default value. The default is the user's stored preference when there is one, and otherwise
 * the table's default column. A value type is set only when the row's type number is a defined
 * ValueDataType. Any exception records one SEARCH_PARAMATER_IMPL_ERROR and stops the loop, keeping
 * parameters already added.
 */
using System;
using DM2ContentIndexingMsg;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using DM2WebDB;

namespace com.pelvevel.biz.dataService
{
    public class SearchParameterImpl : IDataService 
    {
        public SearchParameterImpl()
        {

        }

        void IDataService.execute(ref DataServiceResp resp, int ccn, string userGUID)
        {
            if (resp.errList == null)
                resp.errList = new List<Error>();

            if (resp.listofContainerItems == null)
                resp.listofContainerItems = new List<ContainerItem>();

            PopulateSearchParameters(ref resp, ccn, userGUID);
        }
        
        public void refresh()
        {
        }
        private void PopulateSearchParameters(ref DataServiceResp resp, int ccn, string userGUID)
        {
            try
            {
                DataTable dt = new dmSearchParameter().GetSearchParameter();
                if (dt != null && dt.Rows.Count > 0)
                {
                    Int32 i = 0;
                    foreach (DataRow row in dt.Rows)
                    {
                        SearchParameter searchParamObj = new SearchParameter();
                        // Int32.Parse throws on a non-numeric id. The outer catch then ends
                        // processing of all remaining rows.
                        searchParamObj.ID = Int32.Parse(row[((dmSearchParameter.Columns)(0)).ToString()].ToString());
                        searchParamObj.name = row[((dmSearchParameter.Columns)(1)).ToString()].ToString();

                        // char.Parse needs exactly one character. An empty or longer separator
                        // throws and ends the loop the same way.
                        char Separator= char.Parse(row[((dmSearchParameter.Columns)(3)).ToString()].ToString());

                        if (Separator != ';' || Separator != ','  )  // false indicates multi value in Value
                        {
                            // Example: "a;b;c" with separator ';' gives ["a","b","c"], all held by
                            // a single Value object.
                            String[] values = row[((dmSearchParameter.Columns)(4)).ToString()].ToString().Split(Separator);
                            List<Value> valuesObj = new List<Value>();
                            Value valObj = null;

                            valObj = new Value();
                            valObj.values = new List<string>();
                            valObj.values.AddRange(values);

                            // An undefined type number leaves valtype unset instead of throwing.
                            if (Enum.IsDefined(typeof(ValueDataType), Int32.Parse(row[((dmSearchParameter.Columns)(2)).ToString()].ToString())))
                            {
                                valObj.valtype = new DM2ContentIndexingMsg.ValueType();
                                valObj.valtype.valTyp = (ValueDataType)Int32.Parse(row[((dmSearchParameter.Columns)(2)).ToString()].ToString());
                            }
                            
                            valuesObj.Add(valObj);
                            searchParamObj.possibleValues = valuesObj;

                        }

                        //default value from table USR_SEARCH_PARAMETERS_USER_PREFERENCE
                        Object defaultValue = new dmSearchParamPreference().GetSearchParamPreference(searchParamObj.ID, userGUID);
                        // The preference lookup runs once per row, by parameter id and user GUID.
                        // Any non-null result is used through ToString.
                        if (defaultValue != null)
                        {
                            Value val = new Value();
                            val.values = new List<string>();
                            val.values.Add(defaultValue.ToString()); // single default value
                            // The type column is parsed again here. i only carries this value into
                            // the check below.
                            i = Int32.Parse(row[((dmSearchParameter.Columns)(2)).ToString()].ToString());
                            if(Enum.IsDefined(typeof(ValueDataType),i))
                            {
                                val.valtype = new DM2ContentIndexingMsg.ValueType();
                                val.valtype.valTyp = (ValueDataType)i;
                            }
                            
                            searchParamObj.defaultValue = val;
                        }
                        //default value from table SEARCH_PARAMETERS
                        else
                        {
                            Value val = new Value();
                            val.values = new List<string>();
                            // Without a user preference, column 5 supplies the single default
                            // value.
                            val.values.Add(row[((dmSearchParameter.Columns)(5)).ToString()].ToString()); // single default value
                            i = Int32.Parse(row[((dmSearchParameter.Columns)(2)).ToString()].ToString());
                            if (Enum.IsDefined(typeof(ValueDataType), i))
                            {
                                val.valtype = new DM2ContentIndexingMsg.ValueType();
                                val.valtype.valTyp = (ValueDataType)i;
                            }
                            searchParamObj.defaultValue = val;
                        }


                        // Parameters are appended in table order.
                        resp.listOfParameters.Add(searchParamObj);

                    }
                }
            }
            catch (Exception e)
            {
                //create Error Obj
                Error errorObj = new Error();
                // Only the stack trace is kept, not the message.
                errorObj.errLogMessage = e.StackTrace;
                errorObj.errorCode = (int)ServerErrorCodes.SEARCH_PARAMATER_IMPL_ERROR;
                resp.errList.Add(errorObj);
            }
        }
    }
}
