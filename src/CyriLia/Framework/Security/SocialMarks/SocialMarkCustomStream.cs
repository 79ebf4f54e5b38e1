using CyriLia.Framework.Authentication;
using CyriLia.Framework.Config;
using CyriLia.Framework.Model;
using CyriLia.Framework.Security.SocialMarks;
using CyriLia.Framework.Utilities;

namespace CyriLia.Framework.Security.SocialMarks
{
}
