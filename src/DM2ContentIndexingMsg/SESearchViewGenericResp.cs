/*
 * Pairs one Error with a list of SESearchView entries.
 */
using System.Collections.Generic;

namespace DM2ContentIndexingMsg
{
    public class SESearchViewGenericResp
    {
        public Error error;
        public List<SESearchView> searchViewList;
    }
}
