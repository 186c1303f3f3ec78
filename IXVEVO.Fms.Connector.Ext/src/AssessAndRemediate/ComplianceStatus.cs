namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
   /// <summary>
   /// Final per-item outcome. Callers use the member names as strings.
   /// </summary>
   public enum ComplianceStatus
   {
      AssessmentNotPerformed,
      AssessmentFailure,
      RemediationNotPerformed,
      RemediationFailure,
      Compliant,
      Remediated,
      InvalidApplicationState,
   }
}
