/*
 * Adapts tag handling to the container interface: add, delete and update requests become tagging
 * calls, and fetched tags become container responses. Adding goes through SaveTag with a
 * TagOperationReq built from the container request, while delete and most updates pass the
 * request's tagModifyRequest to ModifyTag. Reads build a GetTagsReq for one container, call
 * getTagInfo and pass the result through convert, which also fills in each tag's full name and
 * attribute flags. The modify path reports failures as errList entries rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using com.pelvevel.biz.common;
using com.pelvevel.biz.container.core;
using com.pelvevel.biz.helper.tag;
using com.pelvevel.biz.legacy;
using CommonDataContract;
using CVCommonUtilityCodeStandard;
using CVDM2WebLibStandard;
using DM2ContentIndexingDataContract;
using DM2WebDB;
using DM2WebLib;
using ManagedLogger = ManagedLogging.ManagedLogger;
namespace com.pelvevel.biz.container.type
{
   public class TagSet : global::com.pelvevel.biz.container.core.Container
   {
      /// <summary>
      /// The kind of save comes from the request's operationType as mapped by GetOperationType, not
      /// from this method's name.
      /// </summary>
      public override GenericResp AddITems(ContainerItemOpearationReq addItemsReq)
      {
         return TagOperation(addItemsReq);
      }

      /// <summary>
      /// Uses only tagModifyRequest. If that is null, the response carries error 1001 and the
      /// tagging layer is not called.
      /// </summary>
      public override GenericResp DeleteItems( ContainerItemOpearationReq deleteItemReq )
      {
         return TagModifyOperation( deleteItemReq );
      }

      public override GenericResp UpdateItem(ContainerItemOpearationReq updateItemReq)
      {
         // Falls back to SaveTag when tagModifyRequest's operationType is UNKNOWN or its tags list
         // is missing or empty. A null request or a null tagModifyRequest also lands there,
         // because the null-conditional Count comparison yields false and is then negated. Only a
         // known operation type with at least one tag goes to ModifyTag.
         if ( updateItemReq?.tagModifyRequest?.operationType == OperationType.UNKNOWN || !( updateItemReq?.tagModifyRequest?.tags?.Count > 0 ) )
            return TagOperation(updateItemReq);
         else
            return TagModifyOperation(updateItemReq);

      }

      public override GetContainerItemResp GetItems( GetContainerItemReq containerReq )
      {
         string methodName = "TagSet:GetItems";
         GetTagsReq tagReq = CreateGetTagRequest( containerReq );
         GetContainerItemResp finalResp = null;

         object resp = dmTagging.getInstance().getTagInfo( tagReq );
         // Anything other than a GetTagsResp, including null, is logged at debug level, and the
         // method returns null.
         if ( resp != null && resp is GetTagsResp )
         {
            GetTagsResp tagResp = resp as GetTagsResp;
            finalResp = ( GetContainerItemResp )convert( tagResp );
         }
         else
         {
            GlobalInitializer.getLogger().DebugLvl( methodName, ( int )ManagedLogger.DebugLevel.ApplicationLvl, "Did not return TagResp" );
         }
         return finalResp;
      }

      public override GenericResp DeleteContainerItems( ContainerDeleteRequest deletionReq )
      {
         // Returns a new GenericResp with nothing set and makes no tagging call, whatever the
         // request holds.
         return new GenericResp();
      }

      #region helper funtions

      private GenericResp TagOperation( ContainerItemOpearationReq addItemsReq )
      {
         TagOperationReq tagReq = createTagOperationReq( addItemsReq );
         TagOperationResp tagResp = null;
         tagResp = dmTagging.getInstance().SaveTag( tagReq );

         // A null SaveTag result passes through convert as null and is returned as null. Any other
         // non-TagOperationResp object would make this cast throw.
         return ( GenericResp ) convert( tagResp );
      }

      private GenericResp TagModifyOperation( ContainerItemOpearationReq modifyItemReq )
      {
         string methodName = "TagSet:TagModifyOperation";
         GenericResp genericResp = new GenericResp();
         // The list is created up front, so an empty errList means success and callers can read
         // Count without a null check.
         genericResp.errList = new List< Error >();

         // A null modifyItemReq throws on the property access and is caught below, giving error
         // 1001 with the exception's message.
         try
         {
            if ( modifyItemReq.tagModifyRequest != null )
            {
               var req = modifyItemReq.tagModifyRequest;
               var resp = dmTagging.getInstance().ModifyTag( req );
               // A null reply, or a reply of another type, records error 1002. A GenericResp with
               // a non-zero errorCode has its code and message copied into one error entry.
               if ( resp != null && resp is CVGuiDataContract.GenericResp )
               {
                  if ( ( resp as CVGuiDataContract.GenericResp ).errorCode != 0 )
                  {
                     genericResp.errList.Add(pelvevel.biz.common.utils.AddError((resp as CVGuiDataContract.GenericResp).errorCode, (resp as CVGuiDataContract.GenericResp).errorMessage, methodName));
                  }
                  else
                  {
                     GlobalInitializer.getLogger().DebugLvl( methodName, ( int )ManagedLogger.DebugLevel.ApiLvl, "Modify operation completed successfully" );
                  }
               }
               else
               {
                  genericResp.errList.Add( pelvevel.biz.common.utils.AddError(1002, "Response object is null", methodName));
               }
            }
            else
            {
               genericResp.errList.Add(pelvevel.biz.common.utils.AddError(1001, "Request object is null", methodName));
            }
         }
         catch ( Exception e )
         {
            GlobalInitializer.getLogger().logException( methodName, e );
            genericResp.errList.Add(pelvevel.biz.common.utils.AddError(1001, string.Format("Exception : {0}", e.Message), methodName));
         }
         return genericResp;
      }

      private GetTagsReq CreateGetTagRequest( GetContainerItemReq containerReq )
      {
         // Asks for all attributes of exactly one container. containerOpReq must be non-null, or
         // reading container and userGuid throws.
         GetTagsReq tagReq = new GetTagsReq();

         AttributeFlag attribute = new AttributeFlag();
         attribute.all = true;
         tagReq.attribute = attribute;
         tagReq.containers = new List< DM2ContentIndexingDataContract.Container >();
         tagReq.containers.Add( containerReq.containerOpReq.container );
         tagReq.userGuid = containerReq.containerOpReq.userGuid;
         tagReq.disabled = -1;
         tagReq.isTableOutput = false;
         return tagReq;
      }

      /// <summary>
      /// Dispatches on the runtime type: a GetTagsResp becomes a GetContainerItemResp, a
      /// TagOperationResp becomes a GenericResp, and any other value, null included, is returned
      /// unchanged.
      /// </summary>
      private object convert( object resp )
      {
         string methodName = "TagSet:convertContainerTagsRespToContainerItemResp";

         if ( resp != null )
         {
            if ( resp is GetTagsResp )
            {
               GetTagsResp tagResp = ( GetTagsResp )resp;
               GetContainerItemResp itemResp = new GetContainerItemResp();
               //indicates success
               if ( tagResp.errList == null || tagResp.errList.Count == 0 )
               {
                  // Tags are updated in place before the list reference is handed over, so
                  // itemResp holds the same tag objects as tagResp.
                  ModifyTagStructure( tagResp );
                  itemResp.tagSetsAndItems = tagResp.containerTags;
               }
                // error indicates error
               else if ( tagResp.errList != null && tagResp.errList.Count > 0 )
               {
                  // Only the first error's code and log message are copied, so when three errors
                  // come back the caller sees one.
                  itemResp.errList = new List< Error >();
                  Error finalError = new Error();
                  finalError.errorCode = tagResp.errList[0].errorCode;
                  finalError.errLogMessage = tagResp.errList[0].errLogMessage;
                  itemResp.errList.Add( finalError );
                  GlobalInitializer.getLogger().DebugLvl( methodName, ( int )ManagedLogger.DebugLevel.ApplicationLvl,
                      "Error returned from CS. ErroCode:[{0}], ErrorMessage[{1}]", tagResp.errList[0].errorCode, tagResp.errList[0].errLogMessage );
               }
               return itemResp;

            }
            else if ( resp is TagOperationResp )
            {
               TagOperationResp tagResp = ( TagOperationResp )resp;
               GenericResp setResp = new GenericResp();

               if ( tagResp.errList == null || tagResp.errList.Count == 0 )
               {
                  {
                     try
                     {
                        // The tag is encoded as XML into genericRespObject. If encoding throws,
                        // the exception is logged and setResp is returned with neither a payload
                        // nor an error entry.
                        setResp.genericRespObject = XMLHelper.encode( tagResp.tag );
                        setResp.messageName = "Tag";
                     }
                     catch ( Exception ex )
                     {
                        GlobalInitializer.getLogger().logException( methodName, ex );
                     }
                  }
               }
               else
               {
                  // Every error entry is copied here, unlike the GetTagsResp branch.
                  setResp.errList = new List< Error >();
                  foreach ( var item in tagResp.errList )
                  {
                     setResp.errList.Add( item );
                  }
               }
               return setResp;

            }
         }
         return resp;

      }

      private TagOperationReq createTagOperationReq( Object addItemsReq )
      {
         TagOperationReq req = null;
         // Returns null for a null input or any other type. Otherwise userInfo must be non-null,
         // or reading userGuid throws.
         if ( addItemsReq != null && addItemsReq is ContainerItemOpearationReq )
         {
            ContainerItemOpearationReq itemReq = ( ContainerItemOpearationReq )addItemsReq;
            req = new TagOperationReq();
            req.container = itemReq.orgContainer;
            req.userGuid = itemReq.userInfo.userGuid;
            req.operationType = GetOperationType( itemReq.operationType );
            req.tag = itemReq.tag;
         }
         return req;
      }
      /// <summary>
      /// ADDTAG, UPDATETAG and DELETETAG become ADD, UPDATE and DELETE. Every other value becomes
      /// UNKNOWN.
      /// </summary>
      private OperationType GetOperationType( ContainerItemOpType containerItemOpType )
      {
         OperationType opType = OperationType.UNKNOWN;
         switch ( containerItemOpType )
         {
            case ContainerItemOpType.ADDTAG:
               opType = OperationType.ADD;
               break;

            case ContainerItemOpType.UPDATETAG:
               opType = OperationType.UPDATE;
               break;
            case ContainerItemOpType.DELETETAG:
               opType = OperationType.DELETE;
               break;
         }
         return opType;
      }

      /// <summary>
      /// Reverses the mapping above. A value outside the four cases, such as an undefined integer
      /// cast to the enum, also yields UNKNOWN.
      /// </summary>
      private DM2ContentIndexingDataContract.ContainerItemOpType GetOperationType(OperationType opType)
      {
         switch (opType)
         {
            case OperationType.ADD:
               return DM2ContentIndexingDataContract.ContainerItemOpType.ADDTAG;
            case OperationType.UPDATE:
               return DM2ContentIndexingDataContract.ContainerItemOpType.UPDATETAG;
            case OperationType.DELETE:
               return DM2ContentIndexingDataContract.ContainerItemOpType.DELETETAG;
            case OperationType.UNKNOWN:
               return DM2ContentIndexingDataContract.ContainerItemOpType.UNKNOWN;
         }
         return DM2ContentIndexingDataContract.ContainerItemOpType.UNKNOWN;
      }

      private void ModifyTagStructure( GetTagsResp resp )
      {
         if(resp != null && resp.containerTags != null && resp.containerTags.Count > 0)
         {
            foreach(var containerTagItem in resp.containerTags)
            {
               string containerName = string.Empty;
               string aliasName = string.Empty;

               // The owner part is aliasName when it is non-empty, otherwise userName, so an owner
               // with an empty alias and a set userName contributes userName. A null container or
               // ownerInfo leaves the matching parts as empty strings for getTagFullName.
               if(containerTagItem.container != null)
               {
                  containerName = containerTagItem.container.containerName;
                  if(containerTagItem.container.ownerInfo != null)
                  {
                     aliasName = string.IsNullOrEmpty(containerTagItem.container.ownerInfo.aliasName) ? 
                        containerTagItem.container.ownerInfo.userName : 
                        containerTagItem.container.ownerInfo.aliasName;
                  }
               }

               if(containerTagItem.tags != null && containerTagItem.tags.Count > 0)
               {
                  foreach(var itemTag in containerTagItem.tags)
                  {
                     // Null tags are skipped. For the others, fullName and attribute are
                     // overwritten on the objects held by resp.
                     if(itemTag != null)
                     {
                        itemTag.fullName = TagHelper.getTagFullName(aliasName, containerName, itemTag.name);
                        itemTag.attribute = GetAttributeFlag(itemTag.flags);
                     }
                  }
               }
            }
         }
      }

      private AttributeFlag GetAttributeFlag(long flags)
      {
         AttributeFlag attribute = new AttributeFlag();
         int intFlags = Convert.ToInt32(flags);
         // Each flag is tested on its own as a bit mask. A value carrying the DISABLED and HIDDEN
         // bits sets disabled and hidden while system stays false, and zero sets none of them.
         if ((flags & (long)AttributeFlag.AttributeFlagEnum.DISABLED) == (long)AttributeFlag.AttributeFlagEnum.DISABLED)
         {
            attribute.disabled = true;
         }
         if ((flags & (long)AttributeFlag.AttributeFlagEnum.SYSTEM) == (long)AttributeFlag.AttributeFlagEnum.SYSTEM)
         {
            attribute.system = true;
         }
         if ((flags & (long)AttributeFlag.AttributeFlagEnum.HIDDEN) == (long)AttributeFlag.AttributeFlagEnum.HIDDEN)
         {
            attribute.hidden = true;
         }

         return attribute;
      }
      #endregion
   }
}
