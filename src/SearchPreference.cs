/*
 * Saves a user's preferred values for one search parameter, calling dmSearchParamPreference once
 * per value, and answers with a Value whose list holds a single "True" or "False". The request and
 * the last response are kept in instance fields, so calls on one shared instance overwrite each
 * other's state.
 */
using System;
using System.Collections.Generic;
using DM2WebLib;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using com.pelvevel.biz.legacy;
using com.pelvevel.biz.common;
using pelvevel.utils;
using com.pelvevel.biz.dataService;
using com.pelvevel.biz.applib.search.utils;
using System.Collections.Concurrent;
using com.pelvevel.biz.security;
using DM2WebDB;
using com.pelvevel.biz.common.helper;
using com.pelvevel.biz.search;
using com.pelvevel.biz.dataService.BackWardsCompatibility;

public class SearchPreference
{
    DM2ContentIndexingMsg.SearchParamPreference req ;
    DM2ContentIndexingMsg.Value resp;

    public DM2ContentIndexingMsg.Value SaveSearchPeference(DM2ContentIndexingMsg.SearchParamPreference req)
    {
        this.req = req;
        // With a null request this empty Value is what gets returned; its values list is not
        // filled by this code.
        resp = new DM2ContentIndexingMsg.Value();
        bool result = false;
        DM2ContentIndexingMsg.Value response = new DM2ContentIndexingMsg.Value();
        response.values = new List<string>();

        try
        {
            if (this.req != null)
            {
                // Each preferred value is saved separately, and False is reported if any save
                // fails; an empty list reports False. A null preferredValue throws and is
                // caught below.
                for (int i = 0; i < this.req.preferredValue.values.Count; i++)
                {
                    result = new dmSearchParamPreference().SaveParamPreference(this.req.paramName, this.req.userGuid, this.req.preferredValue.values[i]) && (i == 0 || result);
                }
                response.values.Add(Convert.ToString(result));
                this.resp = response;
            }
        }
        catch (Exception ex)
        {
            // On any exception the caller still gets a one-item list holding result as it stood
            // when the throw happened, so a failure on the first value reports False.
            var err = new DM2ContentIndexingMsg.Error();
            err.errLogMessage = ex.StackTrace;
            err.errorCode = 9000;
            response.values.Add(Convert.ToString(result));
            this.resp = response;
            return this.resp;
        }
        return this.resp;
    }
}
