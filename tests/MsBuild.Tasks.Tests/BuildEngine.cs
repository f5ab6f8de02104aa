/*
 * Records the text of every message and error that a task under test logs, in two lists that tests
 * check after Execute, and makes new temporary folders for test input and output. Custom events
 * and warnings are dropped, and a request to build another project throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.Build.Framework;

namespace MsBuild.Tasks.Tests
{
    /// <summary>
    /// Takes the place of MSBuild for a task under test: keeps what the task logs.
    /// </summary>
    public class BuildEngine : IBuildEngine
    {
        private readonly List<string> messages = new List<string>();
        private readonly List<string> errors = new List<string>();

        public List<string> Messages
        {
            get { return messages; }
        }

        public List<string> Errors
        {
            get { return errors; }
        }

        public bool ContinueOnError
        {
            get { return false; }
        }

        public int LineNumberOfTaskNode
        {
            get { return 0; }
        }

        public int ColumnNumberOfTaskNode
        {
            get { return 0; }
        }

        public string ProjectFileOfTaskNode
        {
            get { return "test.proj"; }
        }

        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
        {
            throw new NotSupportedException();
        }

        public void LogCustomEvent(CustomBuildEventArgs e)
        {
        }

        public void LogErrorEvent(BuildErrorEventArgs e)
        {
            // Only the message text is kept; the file, line and code of the error are dropped.
            errors.Add(e.Message);
        }

        public void LogMessageEvent(BuildMessageEventArgs e)
        {
            messages.Add(e.Message);
        }

        public void LogWarningEvent(BuildWarningEventArgs e)
        {
        }

        /// <summary>
        /// A new empty folder under the temporary folder.
        /// </summary>
        public static string NewFolder()
        {
            // A GUID name gives each call its own folder, so tests cannot see each other's files;
            // FullName returns the absolute path of the created folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }
    }
}
