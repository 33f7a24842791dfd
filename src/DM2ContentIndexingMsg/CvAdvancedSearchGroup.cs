using System;
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class CvAdvancedSearchGroup
    {
        public List<CVSearchGroup> commonFilter;
        public CVSearchKeyword cvSearchKeyword;
        public List<CVSearchGroup> fileFilter;
        public List<CVGalaxySecurityGroup> galaxyFilter;
    }
}
