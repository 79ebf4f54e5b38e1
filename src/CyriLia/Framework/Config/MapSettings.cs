/*
 * Resolves a dotted key to a string. The first segment picks a live object, and the remaining
 * segments are walked by reflection. For "ActiveUser.Token", the root gives the active level from
 * the auth service, then its Token property is read and converted to a string.
 */
using MvvmCross;
using CyriLia.Framework.Authentication;
using CyriLia.Framework.Manager.Learning;
using CyriLia.Framework.Model;
using CyriLia.Framework.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace CyriLia.Framework.Config
{
    public class MapSettings
    {
        private const String ActiveActivity = "ActiveActivity";

        private const String ActiveLevel = "ActiveLevel";

        private const String ActiveUser = "ActiveUser";

        public static async Task<String> Get(String key)
        {
            var components = key.Split('.').ToList();
            object instance = null;
            var value = "";

            try
            {
                // A root other than the three constants leaves instance null, and the result is
                // then null instead of an empty string.
                var root = components[0];
                components.RemoveAt(0);

                if (root == ActiveActivity)
                {
                    instance = Mvx.IoCProvider.Resolve<ILearningService>().ActiveActivity();
                }
                else if (root == ActiveLevel || root == ActiveUser)
                {
                    // ActiveUser and ActiveLevel both resolve to the active level object.
                    instance = await Mvx.IoCProvider.Resolve<IAuthService>().ActiveLevel();
                }

                value = RequestValue(instance, components);
            }
            catch (Exception e)
            {
                // Any error while walking the path is reported, and the empty string is returned.
                IxvelioSystemMessage.Create(SystemMessageType.Crash, e).Send();
            }

            return value;
        }

        private static String RequestValue(object instance, List<string> components)
        {
            if (instance == null || components == null)
            {
                return instance?.ToString();
            }

            // A bare root key such as "ActiveLevel" leaves no segments, so the root's own ToString
            // is returned.
            var result = instance;

            foreach (var component in components)
            {
                // Each segment is tried first as a public property, then as a parameterless public
                // method. A segment that is neither, or a null intermediate value, throws, and the
                // exception is caught in Get.
                var itemProperty = result.GetType().GetProperty(component);

                if (itemProperty != null)
                {
                    result = itemProperty.GetValue(result);
                    continue;
                }

                result = result.GetType().GetMethod(component).Invoke(result, null);
            }


            return result?.ToString();
        }

        private static async Task<T> UserToken<T>()
        {
            // Only string is supported, and any other T gives default(T). With no active level,
            // the token is null.
            if (typeof(T) != typeof(string))
            {
                return default(T);
            }

            var level = await Mvx.IoCProvider.Resolve<IAuthService>().ActiveLevel();
            string token = null;

            if (level != null)
            {
                token = level.Token;
            }

            return (T)(object)token;
        }
    }
}
