/*
 * Contract for listing the account's sales points and creating a new one.
 */
using System.Collections.Generic;
using Clients.ZendeNix.Models;

namespace Clients.ZendeNix.Pos
{
    public interface IPosClient
    {
        List<PosResponse> GetPosList();

        PosResponse CreatePost(string posName);
    }
}
