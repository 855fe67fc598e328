/*
 * Response to a refund request, adding nothing beyond the shared code and error fields.
 */
namespace Clients.ZendeNix.Models
{
    public class ReturnResponse : ResponseBase
    {
        
    }
}
