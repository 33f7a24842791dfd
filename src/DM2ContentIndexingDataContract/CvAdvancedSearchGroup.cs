/*
 * Splits an advanced search into common filter groups and galaxy filters.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingDataContract
{
    public class CvAdvancedSearchGroup
    {
        public List<CVSearchGroup> commonFilter;
        public List<CVGalaxySecurityGroup> galaxyFilter;
    }
}
