namespace MisaLio.Server.History
{
    /// <summary>
    /// Recording state of a data point: Running while its expression gives values, Faulted after a fault
    /// observation was recorded, so that a run of faults records once.
    /// </summary>
    enum ItemState
    {
        Running,
        Faulted
    }
}
