// Stand-in for the Task Scheduler COM interop (Windows' own scheduler, not served by any registry
// here): the root folder it connects to holds no tasks and no folders.
using System.Collections;

namespace TaskScheduler
{
    public interface IRegisteredTask
    {
    }

    public interface ITaskFolder
    {
        IEnumerable GetTasks(int flags);

        IEnumerable GetFolders(int flags);
    }

    public class TaskSchedulerClass
    {
        public void Connect(object serverName, object user, object domain, object password)
        {
        }

        public ITaskFolder GetFolder(string path)
        {
            return new EmptyFolder();
        }

        private class EmptyFolder : ITaskFolder
        {
            public IEnumerable GetTasks(int flags)
            {
                return new IRegisteredTask[0];
            }

            public IEnumerable GetFolders(int flags)
            {
                return new ITaskFolder[0];
            }
        }
    }
}
