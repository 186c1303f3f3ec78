namespace IXVEVO.Fms.Connector.Ext.AssessAndRemediate
{
   /// <summary>
   /// The member names are written into ResultDetails as keys, so renaming a member changes the
   /// output.
   /// </summary>
   public enum AssessmentAction
   {
      UnknownAssessmentAction,
      RemediationNeededSecretsDoNotMatch,
      RemediationNeededValueNotSet,
      RemediationNeededValuesDoNotMatch,
      RemediationNotNeeded,
      RemediationNotNeededValuesMatch,
      RemediationNotNeedConfigItemNotSupported,
      RemediationUnavailableAssessmentFailure,
      RemediationUnavailableDependentFailures
   }
}
