// Stand-in for the Firebase Unity SDK's app core (Firebase.FirebaseApp's dependency check) and
// Firebase.Extensions.ContinueWithOnMainThread: Firebase is always available here, and every task
// the stand-ins hand out is already complete.
using System;
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public sealed class FirebaseApp
    {
        /// <summary>Answers Available, complete at once.</summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync() => Task.FromResult(DependencyStatus.Available);
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        /// <summary>The stand-ins' tasks are complete when handed out, so the continuation runs at once
        /// on the calling (main) thread.</summary>
        public static Task ContinueWithOnMainThread(this Task task, Action<Task> continuation)
        {
            continuation(task);
            return Task.CompletedTask;
        }

        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            continuation(task);
            return Task.CompletedTask;
        }
    }
}
