/*
 * Maps a DM2EntityType to a new container that implements IContainerOperation, and supplies
 * default names and descriptions for some container types. Callers choose a container by entity
 * type and then use it only through the interface. Each successful call builds a fresh instance,
 * so calls share no state.
 */
using com.pelvevel.biz.container.core;
using com.pelvevel.biz.container.type;
using DM2ContentIndexingDataContract;
using LegalHold = com.pelvevel.biz.container.type.LegalHold;
namespace com.pelvevel.biz.container.factory
{
   public class ContainerFactory
   {
      /// <summary>
      /// With no type given, a ReviewSet is returned, the same as for ENTITY_REVIEW.
      /// </summary>
      public static IContainerOperation getContainer()
      {
         return new ReviewSet();
      }

      public static IContainerOperation getContainer( DM2EntityType typeOfContainer )
      {
         // Passes a null userGUID. Of the mapped types, only the export case forwards this value,
         // to DownLoadSet.
         return getContainer( typeOfContainer, null );
      }

      public static IContainerOperation getContainer( DM2EntityType typeOfContainer, string userGUID )
      {
         // Stays null for any entity type without a case below, and that null is returned, so
         // callers must check the result.
         IContainerOperation containerObj = null;
         switch (typeOfContainer)
         {
            case DM2EntityType.ENTITY_REVIEW:
               containerObj = new ReviewSet();
               break;

            case DM2EntityType.ENTITY_QUERY:
               containerObj = new QuerySet();
               break;

            case DM2EntityType.ENTITY_EXPORT:
               containerObj = new DownLoadSet( userGUID );
               break;

            case DM2EntityType.ENTITY_LEGAL_HOLD:
               containerObj = new LegalHold();
               break;

            case DM2EntityType.ENTITY_TAG:
               containerObj = new TagSet();
               break;
            case DM2EntityType.ENTITY_ASYNC_EXPORT:
               containerObj = new AsyncExportSet();
               break;

         }
         return containerObj;
      }
      public static void GetDefaultContainerNameDesc(DM2ContentIndexingDataContract.DM2EntityType containerType, out string defaultName, out string defaultDescription)
      {
         // Both out values start empty because out parameters must be assigned on every path.
         // ENTITY_LEGAL_HOLD, ENTITY_TAG and any other type without a case keep the empty strings.
         defaultName = defaultDescription = string.Empty;
         switch (containerType)
         {
            case DM2ContentIndexingDataContract.DM2EntityType.ENTITY_REVIEW:
               defaultName = "My ReviewSet";
               defaultDescription = "Default Review Set.";
               break;
            case DM2ContentIndexingDataContract.DM2EntityType.ENTITY_QUERY:
               defaultName = "My QuerySet";
               defaultDescription = "Default Query Set.";
               break;

            case DM2ContentIndexingDataContract.DM2EntityType.ENTITY_EXPORT:
               defaultName = "My ExportSet";
               defaultDescription = "Default Export Set.";
               break;

            case DM2ContentIndexingDataContract.DM2EntityType.ENTITY_ASYNC_EXPORT:
               defaultName = "My AsyncExportSet";
               defaultDescription = "Default Asynchronous Export Set.";
               break;

         }
      }
   }
}
