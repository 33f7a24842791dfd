/*
 * Serializable holder for a saved search: its database id, name, keyword, description, query XML
 * and keywords for searching within results. Each property maps straight to one private field with
 * no parsing or validation.
 */
using System;
using System.Data.SqlClient;

using DM2WebLib;

namespace DM2WebDBObjects
{
	/// <summary>
	/// Summary description for MyQuery.
	/// </summary>
	/// 
	[Serializable]
		public class MyQuery
	{

		#region declares
		private string qName;
		private string searchKeyword;
		private string queryDesc;
		private string xml;
		private string id;
		private string searchWithInResultKeywords;
		#endregion

		public MyQuery()
		{ }

		#region Getters and Setters
		public string QueryID	   // whole database id
		{
			get { return id; }
			set { id = value; }
		}

		public string QueryName
		{
			get { return qName; }
			set { qName = value; }
		}

		public string Keyword
		{
			get { return searchKeyword; }
			set { searchKeyword = value; }
		}

		public string Description
		{
			get { return queryDesc; }
			set { queryDesc = value; }
		}

		public string QueryXML
		{

			get
			{
				// The text is stored and returned as given; nothing here checks that it is
				// well-formed XML.
				return xml;
			}

			set
			{
				xml = value;
			}
		}

		public string SearchWithInResultKeywords
		{
			get { return searchWithInResultKeywords; }
			set { searchWithInResultKeywords = value; }
		}
		#endregion

	}
}
