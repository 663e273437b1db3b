/*
 * Lists four online connection states, each pinned to an explicit integer from zero to three.
 */
using Seltevik.Online.SelteVik.API;
using Seltevik.Online.Models;
using Flurl.Http;
using Serilog;

namespace Seltevik.Online
{
    public enum OnlineServiceState
    {
        Offline = 0,
        Connecting = 1,
        Connected = 2,
        Disconnected = 3
    }
}
