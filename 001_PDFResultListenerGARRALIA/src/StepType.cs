namespace PDFResultListener_GARRALIA
{
    /// <summary>
    /// What kind of step a StepResultModel holds; Null for a model without a step (the root).
    /// </summary>
    public enum StepType
    {
        Null,
        LoopBlock,
        TestBlock,
        ExtTestStep,
        ImagePublishingStep,
        InformativeStep,
        TestStep
    }
}
