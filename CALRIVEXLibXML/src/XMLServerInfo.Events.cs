/*
 * Declares the events this class raises: onDBupdate from the update-check timers, and
 * percentchange with download progress from isLatest.
 */
using System;




using System.Windows;

using Microsoft.Win32;

using CALRIVEX.Lib.XML;
using CALRIVEX.Lib.ASC970ServerInfo;
using CALRIVEX.Lib.RemoteTransObject;

using ERR970_CODE = CALRIVEX.Lib.ASC970ServerInfo.ERROR_CODE970;
using System.Drawing.Imaging;

namespace CALRIVEX.Lib.XML
{
	public partial class XMLServerInfo
	{
		public event EventHandler onDBupdate;
		public event EventHandler<persentChangeEventArgs> percentchange;
	} // CLASS END
} // NAME SPACE END
