/*
 * A single diagnostic test that yields one ConnectionDiagnosisResult per run.
 */
using System.Net.Http;

using IXVEVO.Fms.Common.Api.Proxy;

namespace IXVEVO.Fms.Connector.Base
{
    public interface IDiagnostic
    {
        ConnectionDiagnosisResult RunTest();
    }
}
