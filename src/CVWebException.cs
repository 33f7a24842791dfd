/*
 * Exception type whose three constructors pass the message and inner exception straight to
 * System.Exception.
 */
using System;

public class CVWebException : Exception
{
	  public CVWebException() : base() { }
	  public CVWebException(string message) : base(message) { }
	  public CVWebException(string message, System.Exception innerException) : base(message, innerException) { }

}
