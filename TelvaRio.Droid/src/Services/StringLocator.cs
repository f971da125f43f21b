using System;
using Android.Content;
using TelvaRio.Adaptor.Interfaces;

namespace TelvaRio.Droid.Services
{
	public class StringLocator
		:IStringLocator
    {
		public string GetString(string baseString)
		{
			// Resource names cannot contain spaces, so "Print now" is first looked up as
			// "Print_now".
			var androidId = baseString.Replace (' ', '_');

		    var ctx = global::Android.App.Application.Context;

		    //Attempt to retrieve the Id using underscores.
			var resourceId = ctx.Resources.GetIdentifier(androidId, "string", ctx.PackageName);  
			// GetIdentifier returns 0 when no resource matches, so a second lookup with the
			// original text is tried.
			if (resourceId == 0) 
			{
			    try
			    {
			        //Attempt to retrieve the resource with the original string
			        resourceId = ctx.Resources.GetIdentifier(baseString, "string", ctx.PackageName);
			    }
			    catch
			    {
			        resourceId = 0;
			    }
			}   
			// Missing strings yield an empty string rather than null or an exception.
			if (resourceId == 0)
				return "";
			
			return ctx.Resources.GetString(resourceId);
		}
	}
}
