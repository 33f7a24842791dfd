/*
 * Applies a per-field transform to the values of a search query field before they are used.
 * CALTANOXformPolicyManager builds one GenericFieldValueXformPolicy in its constructor and
 * registers a ValuesXformers delegate for each known field name. TransformStringField hands a
 * field and its ValueOperatorSet to GetTransformedValue, which looks up that field's delegate and
 * runs it. Most transforms build a string ValueType with a MODE modifier, check the input with
 * ValidateValueOperatorSet, copy the operator and rewrite each value through a character helper.
 * An unknown field, an empty set, a null transform result or an exception all leave the caller
 * with the original set.
 */
using System.Collections.Generic;
using Pelvevel.InfoRetrieval;
using com.pelvevel.biz.legacy;
using Pelvevel.Utils;
using com.pelvevel.biz.security;

namespace com.pelvevel.biz.search {
    public class GenericFieldValueXformPolicy: ISearchFieldValueXformPolicy {
        /// <summary>
        /// Field name to transformer; the default comparer makes lookups case-sensitive, so "tags"
        /// does not match "TAGS".
        /// </summary>
        protected Dictionary<string, FieldValueXform> map;

        public GenericFieldValueXformPolicy() {
            map = new Dictionary<string, FieldValueXform>();
        }

        public virtual void AddFieldAction(string field, FieldValueXform transformer) {
            string methodName = "GenericFieldValueXformPolicy:AddFieldAction";
            // A null or empty field, or a null transformer, is ignored without logging.
            if (string.IsNullOrEmpty(field) || transformer == null) {
                return;
            }
            try {
                // The indexer replaces any transformer already registered for the field, where Add
                // would throw on a duplicate.
                map[field] = transformer;
            } catch (System.Exception e) {
                GlobalInitializer.getLogger().logException(methodName, e);
            }
        }


        public virtual ValueOperatorSet GetTransformedValue(string field, ValueOperatorSet inputVal) {
            string methodName = "GenericFieldValueXformPolicy:GetTransformedValue";
            ValueOperatorSet value = inputVal;
            // Null or empty sets come back as given, without a lookup.
            if (inputVal == null || inputVal.Values == null || inputVal.Values.Count < 1) {
                return value;
            }
            try {
                FieldValueXform er = null;
                // A null field makes TryGetValue throw ArgumentNullException, which the catch
                // below turns into returning the input.
                if (map.TryGetValue(field, out er) && er != null) {
                    // The result can be null when a transform's validation fails;
                    // TransformStringField then keeps the original set.
                    value = er(inputVal);
                }
            } catch (System.Exception e) {
                // A throwing transform must not lose the caller's values, so the input is restored
                // before logging.
                value = inputVal;
                GlobalInitializer.getLogger().logException(methodName, e);
            }

            return value;
        }
    }

    class CALTANOXformPolicyManager {
        protected GenericFieldValueXformPolicy genStringXformer;
        /// <summary>
        /// Name, folder, URL, email header, subject and attachment fields use ALL mode. EMAIL_TO,
        /// BCC, FROM and CC go through a directory lookup. SMTP addresses, tags and the recipient
        /// list use PHRASE mode, and the two owner fields use PHRASE mode with GUID dash handling.
        /// </summary>
        public CALTANOXformPolicyManager() {
            genStringXformer = new GenericFieldValueXformPolicy();
            genStringXformer.AddFieldAction("FILE_NAME", ValuesXformers.XformStringValuesToStringAndMode);
            genStringXformer.AddFieldAction("FOLDER", ValuesXformers.XformStringValuesToStringAndMode);
            genStringXformer.AddFieldAction("CI_URL", ValuesXformers.XformStringValuesToStringAndMode);
            genStringXformer.AddFieldAction("EMAIL_HEADER", ValuesXformers.XformStringValuesToStringAndMode);
            genStringXformer.AddFieldAction("EMAIL_SUBJECT", ValuesXformers.XformStringValuesToStringAndMode);
            genStringXformer.AddFieldAction("EMAIL_ATTACHMENTNAME", ValuesXformers.XformStringValuesToStringAndMode);
            genStringXformer.AddFieldAction("EMAIL_TO", ValuesXformers.XformUserStringValuesToDirectoryServerUserStringsForEmails);
            genStringXformer.AddFieldAction("EMAIL_BCC", ValuesXformers.XformUserStringValuesToDirectoryServerUserStringsForEmails);
            genStringXformer.AddFieldAction("EMAIL_FROM", ValuesXformers.XformUserStringValuesToDirectoryServerUserStringsForEmails);
            genStringXformer.AddFieldAction("EMAIL_CC", ValuesXformers.XformUserStringValuesToDirectoryServerUserStringsForEmails);
            genStringXformer.AddFieldAction("EMAIL_SMTPBCC", ValuesXformers.XformStringValuesToStringPhraseMode);
            genStringXformer.AddFieldAction("EMAIL_SMTPCC", ValuesXformers.XformStringValuesToStringPhraseMode);
            genStringXformer.AddFieldAction("EMAIL_SMTPTO", ValuesXformers.XformStringValuesToStringPhraseMode);
            genStringXformer.AddFieldAction("EMAIL_SMTPFROM", ValuesXformers.XformStringValuesToStringPhraseMode);
            genStringXformer.AddFieldAction("TAGS", ValuesXformers.XformStringValuesToStringPhraseMode);
            genStringXformer.AddFieldAction("EMAIL_RECIPIENTLIST", ValuesXformers.XformStringValuesToStringPhraseMode);
            genStringXformer.AddFieldAction("OWNER", ValuesXformers.XformStringValuesToStringPhraseModeForGUIDs);
            genStringXformer.AddFieldAction("CVOWNER", ValuesXformers.XformStringValuesToStringPhraseModeForGUIDs);
        }

        public ValueOperatorSet TransformStringField(string field, ValueOperatorSet vals) {
            ValueOperatorSet value = vals;
            ValueOperatorSet newVals = null;

            if (string.IsNullOrEmpty(field) || vals == null || genStringXformer == null) {
                return value;
            }

            newVals = genStringXformer.GetTransformedValue(field, vals);
            // A null from the policy means the transform rejected the input, so the untransformed
            // set is returned instead.
            if (newVals != null) {
                value = newVals;
            }


            return value;
        }
    }


    static class ValuesXformers {

        /// <summary>
        /// Only the ValTyp is compared, not the modifiers, so a string set with any MODE, or none,
        /// passes.
        /// </summary>
        public static bool ValidateValueOperatorSet(ValueOperatorSet inputVals, ValueType inValType) {
            bool result = false;
            if (inputVals == null || inputVals.Values == null || inputVals.Values.Count < 1 || inValType == null || inputVals.Type.ValTyp != inValType.ValTyp) {
                return result;
            }
            result = true;
            return result;
        }

        public static ValueOperatorSet XformUserStringValuesToDirectoryServerUserStringsForEmails(ValueOperatorSet inputVals) {
            string methodName = "ValuesXformers:XformUserStringValuesToDirectoryServerUserStringsForEmails";
            ValueOperatorSet outputVals = inputVals;
            // Used as the MODE when the input carries no modifiers.
            string mode = "SIMPLEANY";

            if (inputVals != null && inputVals.Type != null && inputVals.Type.Modifiers != null) {
                // Each pass overwrites mode, so the last modifier's value wins whatever its name;
                // with MODE=ALL followed by another modifier of value PHRASE, the result is
                // PHRASE.
                foreach (var modifiers in inputVals.Type.Modifiers) {
                    mode = modifiers.Val;
                }
            }

            ValueType valueType = new ValueType();
            valueType.ValTyp = ValueDataType.TYPE_STRING;
            valueType.InsertModifier("MODE", mode, ValueDataType.TYPE_STRING);
            ADSecurityBookKeeper admgr = ADSecurityBookKeeper.Instance;
            // Domains are fetched on every call, before validation; a null response returns the
            // input untouched.
            DM2ContentIndexingMsg.GetLogonListResp response = new _Login().GetDomains(new DM2ContentIndexingMsg.GetLogonListReq());
            if (response == null) {
                return outputVals;
            }

            try {

                // A non-string set fails here and is returned unchanged, because outputVals still
                // holds the input.
                if (ValidateValueOperatorSet(inputVals, valueType)) {
                    outputVals = new ValueOperatorSet();
                    outputVals.Type = valueType;
                    outputVals.ValueOperator = inputVals.ValueOperator;
                    // Resolves the listed user strings to directory user and group GUIDs,
                    // searching the returned domains.
                    System.Collections.Generic.ICollection<string> ad_usergroups = admgr.GetUsersGroupsFromUserList(inputVals.Values, ADSecurityBookKeeper.UserStringListType.ADUserAndGroupGUIDs,  response.domains);
                    if (ad_usergroups != null && ad_usergroups.Count > 0) {
                        outputVals.AddValues(ad_usergroups);
                    }  else {
                        // When nothing resolves, the original strings are kept after
                        // ProcessCharsInString cleans them.
                        outputVals.AddValues(inputVals.Values.ProcessItemsInCollection(ValuesXformers.ProcessCharsInString));
                    }
                }
            } catch (System.Exception e) {
                GlobalInitializer.getLogger().logException(methodName, e);
                outputVals = inputVals;
            }
            return outputVals;
        }

        /// <summary>
        /// Rewrites string values in ALL mode and returns null when the input is not a non-empty
        /// string set.
        /// </summary>
        public static ValueOperatorSet XformStringValuesToStringAndMode(ValueOperatorSet inputVals) {
            ValueOperatorSet outputValues = null;
            ValueType valueType = new ValueType();
            valueType.ValTyp = ValueDataType.TYPE_STRING;
            valueType.InsertModifier("MODE", "ALL", ValueDataType.TYPE_STRING);
            if (ValidateValueOperatorSet(inputVals, valueType)) {

                outputValues = new ValueOperatorSet();
                outputValues.Type = valueType;
                outputValues.ValueOperator = inputVals.ValueOperator;
                outputValues.AddValues(inputVals.Values.ProcessItemsInCollection(ProcessCharsInString));
            }
            return outputValues;
        }

        /// <summary>
        /// Characters outside ?, *, digits, whitespace, word characters, quotes, backslash and
        /// parentheses are replaced with a space, so * and ? remain usable as wildcards.
        /// </summary>
        static string ProcessCharsInString(string strInput) {
            // YOu dont want the search to break because of the *
            // Disallow [^\s\w]|_
            if (string.IsNullOrEmpty(strInput)) {
                return strInput;
            }
            string strRes = TextUtils.ProcessSpecialCharacters(strInput, @"(?<splchars>[^\?\*\d\s\w""\'\\\(\)])", " ");
            // Quotes and backslashes are kept by the first pattern, so this step is what prefixes
            // each one with a backslash.
            return TextUtils.EscapeCharsInString(strRes, @"[""\'\\]", @"\");
        }

        static string ReplaceGUIDChars(string strInput) {
            if (string.IsNullOrEmpty(strInput)) {
                return strInput;
            }
            // Each dash is passed to ProcessSpecialCharacters with X as the replacement; other
            // characters are left alone, unlike in ProcessCharsInString.
            string strRes = TextUtils.ProcessSpecialCharacters(strInput, "[-]", "X");
            return TextUtils.EscapeCharsInString(strRes, @"[""\'\\]", @"\");
        }

        /// <summary>
        /// Same as the ALL transform but sets MODE to PHRASE; returns null on invalid input.
        /// </summary>
        public static ValueOperatorSet XformStringValuesToStringPhraseMode(ValueOperatorSet inputVals) {
            ValueOperatorSet outputValues = null;
            ValueType valueType = new ValueType();
            valueType.ValTyp = ValueDataType.TYPE_STRING;
            valueType.InsertModifier("MODE", "PHRASE", ValueDataType.TYPE_STRING);
            if (ValidateValueOperatorSet(inputVals, valueType)) {
                outputValues = new ValueOperatorSet();
                outputValues.Type = valueType;
                outputValues.ValueOperator = inputVals.ValueOperator;
                outputValues.AddValues(inputVals.Values.ProcessItemsInCollection(ProcessCharsInString));
            }
            return outputValues;
        }


        /// <summary>
        /// PHRASE mode, with values rewritten by ReplaceGUIDChars instead of ProcessCharsInString.
        /// </summary>
        public static ValueOperatorSet XformStringValuesToStringPhraseModeForGUIDs(ValueOperatorSet inputVals) {
            ValueOperatorSet outputValues = null;
            ValueType valueType = new ValueType();
            valueType.ValTyp = ValueDataType.TYPE_STRING;
            valueType.InsertModifier("MODE", "PHRASE", ValueDataType.TYPE_STRING);
            if (ValidateValueOperatorSet(inputVals, valueType)) {
                outputValues = new ValueOperatorSet();
                outputValues.Type = valueType;
                outputValues.ValueOperator = inputVals.ValueOperator;
                outputValues.AddValues(inputVals.Values.ProcessItemsInCollection(ReplaceGUIDChars));
            }
            return outputValues;
        }

        /// <summary>
        /// ANY mode variant of the same pattern; returns null on invalid input.
        /// </summary>
        public static ValueOperatorSet XformStringValuesToStringAnyMode(ValueOperatorSet inputVals) {
            ValueOperatorSet outputValues = null;
            ValueType valueType = new ValueType();
            valueType.ValTyp = ValueDataType.TYPE_STRING;
            valueType.InsertModifier("MODE", "ANY", ValueDataType.TYPE_STRING);
            if (ValidateValueOperatorSet(inputVals, valueType)) {
                outputValues = new ValueOperatorSet();
                outputValues.Type = valueType;
                outputValues.ValueOperator = inputVals.ValueOperator;
                outputValues.AddValues(inputVals.Values.ProcessItemsInCollection(ProcessCharsInString));
            }
            return outputValues;
        }
    }
}
