namespace TwinsOrNotRobot
{
    /// <summary>
    /// The states of MainPage's one-page flow.
    /// </summary>
    public enum ProcessStep
    {
        StepStart,
        StepImageSelectLeft,
        StepImageSelectRight,
        StepBingSearchLeft,
        StepBingSearchRight,
        StepFaceSelectLeft,
        StepFaceSelectRight,
        StepDetectErrorLeft,
        StepDetectErrorRight,
        StepDetectNoFaceLeft,
        StepDetectNoFaceRight,
        StepGo,
        StepResult,
        StepResultImageLeftSelect,
        StepResultImageRightSelect
    }
}
