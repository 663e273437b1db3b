// The program's services are singletons (machine config, PLC, online link): the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
