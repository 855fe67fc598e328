/*
 * Response to a cancel request, carrying only the shared code and error fields.
 */
namespace Clients.ZendeNix.Models
{
    public class CancelResponse : ResponseBase
    {

    }
}
