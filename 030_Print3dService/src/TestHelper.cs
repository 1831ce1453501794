using System;
using System.IO;
using System.Threading;

namespace Print3dService
{
    /// <summary>
    /// Test hooks: when the environment variable PRINT3D_TEST_DIRECTORY names a folder, a file
    /// "component.object.operation.stage" there holds the service at that point (a thrombus) until it is deleted,
    /// and a file "component.mutation" there switches a mutation on.
    /// </summary>
    internal static class TestHelper
    {
        private static readonly string _directory = Environment.GetEnvironmentVariable("PRINT3D_TEST_DIRECTORY");

        public static bool IsEnabled => !string.IsNullOrEmpty(_directory);

        public static void DetectThrombus(CancellationToken cancellationToken, string component, object objectName, string operation, string stage)
        {
            var path = Path.Combine(_directory, string.Join(".", component, objectName, operation, stage));
            while (File.Exists(path))
            {
                cancellationToken.ThrowIfCancellationRequested();
                cancellationToken.WaitHandle.WaitOne(100);
            }
        }

        public static object Mutate(object value, string component, string mutation)
        {
            return File.Exists(Path.Combine(_directory, component + "." + mutation)) ? (object)(value is bool b ? !b : value) : value;
        }
    }
}
