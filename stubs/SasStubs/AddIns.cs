// Stand-in for the host's SAS.Shared.AddIns interfaces and attributes, written from the calls that
// the task makes. It is not the real toolkit: only the members that the task uses are here.
using System;

namespace SAS.Shared.AddIns
{
    public enum ShowResult { NotShowing, ShowNoReturn }

    public enum InputResourceType { Table }

    /// <summary>The data that the host hands to a task: a table, named by its libref and member.</summary>
    public interface ISASTaskData
    {
        string Library { get; }
        string Member { get; }
    }

    /// <summary>What the host tells the task about its active data and the server that runs it.</summary>
    public interface ISASTaskConsumer3
    {
        ISASTaskData ActiveData { get; }
        string AssignedServer { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InputRequiredAttribute : Attribute
    {
        public InputRequiredAttribute(InputResourceType type) { Type = type; }
        public InputResourceType Type { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ClassIdAttribute : Attribute
    {
        public ClassIdAttribute(string classId) { ClassId = classId; }
        public string ClassId { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class VersionAttribute : Attribute
    {
        public VersionAttribute(double version) { Version = version; }
        public double Version { get; private set; }
    }
}
