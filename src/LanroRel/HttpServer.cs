/*
 * Declares an HttpServer class with no members and a constructor that does nothing.
 */
namespace LanroRel
{
    public class HttpServer
    {
        public HttpServer()
        {
        }
    }
}
