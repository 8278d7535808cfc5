namespace BTWUIExt
{
    /// <summary>
    /// The button of a two-button message that Enter presses (App.ShowMessage): the first (OK or
    /// Yes) or the second (Cancel or No), for questions whose safe answer is No.
    /// </summary>
    public enum UIMessage
    {
        DefaultFirstButton,
        DefaultSecondButton
    }

    /// <summary>
    /// The outcome of the last action, which UIShutdown turns into the exit code of a /test run:
    /// 0, -1, -2 and -3 in this order.
    /// </summary>
    public enum TESTRESULT
    {
        TEST_PASS,
        TEST_FAIL,
        TEST_SERVICE_NOT_SUPPORTED,
        TEST_INVALID_ARGS
    }

    /// <summary>
    /// How the proximity service watches the device (the support level that ProximityIsEnabled
    /// reports): 1 is by its audio link, 2 by its headset link. With LINKLOSS the lock follows
    /// the loss of the audio link, so stopping the speakerphone, which holds that link, would
    /// lock the computer unless proximity is switched off first.
    /// </summary>
    public enum PROXIMITY_SUPPORTED
    {
        LINKLOSS = 1
    }
}
