// The root-namespace generation (the Proxy line's, IXVEVO.Fms.CommunicationLibrary.Proxy) is built beside this
// assembly and uses the internal classes of the root files they share (settings, tracing, guards, converters).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IXVEVO.Fms.CommunicationLibrary.Proxy")]
