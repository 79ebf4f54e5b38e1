using CyriLia.Framework.Authentication;
using CyriLia.Framework.Components.Pdf;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using CyriLia.Framework.Utilities;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Org.BouncyCastle.Utilities;

namespace CyriLia.Framework.Security.SocialMarks
{
}
