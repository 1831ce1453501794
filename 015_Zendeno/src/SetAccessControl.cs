using System;
using System.Security.AccessControl;

namespace Zendeno
{
    // Writing the security of a server and of a queue (the security editors of CommonUI), as Job.SetAccessControl does.

    partial class Manager
    {
        public void SetAccessControl(ObjectSecurity security)
        {
            RightsSecurity<ServerRights>.Update(this, Guid.Empty, Guid.Empty, security);
        }
    }

    partial class Queue
    {
        public void SetAccessControl(ObjectSecurity security)
        {
            RightsSecurity<QueueRights>.Update(Manager, Id, Guid.Empty, security);
        }
    }
}
