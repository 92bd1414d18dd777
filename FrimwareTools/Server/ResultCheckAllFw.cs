/*
 * Holds release and beta firmware check results together, stored as given with no null or error
 * check.
 */
using FrimwareTools.Server;

namespace FrimwareTools.Server
{
    public class ResultCheckAllFw
    {
        internal ResultCheckAllFw(ResultCheckFw releaseFw, ResultCheckFw betaFw)
        {
            ReleaseFw = releaseFw;
            BetaFw = betaFw;
        }

        public ResultCheckFw ReleaseFw { get; private set; }
        public ResultCheckFw BetaFw { get; private set; }
    }
}
