namespace Print3dManager
{
    public enum ManagerInstanceMode
    {
        SingleInstance,
        MultipleInstances
    }
}
