/* Stand-in for hookkey.dll, the native keyboard hook that blocks the task-switch keys on Windows.
   A device-level hook can't be had here: it takes the call and reports success. */
int DisableTaskKeys(int bDisable, int bBeep)
{
    return 1;
}
