/*
 * Server kinds; the first member, Underfined, is 0 and thus the default, and the rest count up in
 * order.
 */
namespace CyriLia.Framework.Utilities.Enum
{
    public enum ServerType
    {
        Underfined, Sunflower, Cactus, Library, Learning, Manager,
        Default, Gamification, NoAuth, Open, OpenAPI, Production, ProductionFifthCore, SistemasWebLibraryServer, SistemasWebPrincipalServer, TestServer
    }
}
