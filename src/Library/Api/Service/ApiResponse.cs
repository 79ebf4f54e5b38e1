/*
 * Holds a response data string and whether it came from cache.
 */
namespace Library.Api.Service
{
    public class ApiResponse
    {
        public string Data { get; set; }
        public bool FromCache { get; set; }
    }
}
