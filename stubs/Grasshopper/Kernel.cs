// Stand-in for Grasshopper.Kernel (Grasshopper, the host that loads this plug-in, is not rebuilt):
// the members that Tetra calls, plus the little a host needs to drive a component: set its
// inputs, solve it, read its outputs, its Message, runtime messages and icon.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }

    public enum GH_RuntimeMessageLevel { Warning, Error }

    public enum GH_Exposure { primary, secondary, quarternary }

    public enum GH_Conversion { Both }

    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }
        public abstract Bitmap Icon { get; }
        public abstract string Description { get; }
        public abstract Guid Id { get; }
        public abstract string AuthorName { get; }
        public abstract string AuthorContact { get; }
    }

    public interface IGH_Goo
    {
        bool CastTo<T>(out T target);
    }

    public static class GH_Convert
    {
        private class Goo : IGH_Goo
        {
            internal object Value;

            public bool CastTo<T>(out T target)
            {
                target = Value is T t ? t : default;
                return Value is T;
            }
        }

        public static IGH_Goo ToGoo(object data) => new Goo { Value = data };

        /// <summary>
        /// Only an object that already is a Mesh converts, and the same instance is handed back.
        /// Grasshopper's GH_Convert.ToMesh also converts other geometry such as Breps, so a
        /// non-mesh input fails here where Grasshopper may convert it.
        /// </summary>
        public static bool ToMesh(object data, ref Mesh rhinoMesh, GH_Conversion conversion_level)
        {
            if (!(data is Mesh m))
                return false;
            rhinoMesh = m;
            return true;
        }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int paramIndex, object data);
        bool SetDataList(int paramIndex, IEnumerable data);
    }

    public abstract class GH_Component
    {
        internal class Param
        {
            internal List<object> Default;
            internal List<object> Data;
        }

        public abstract class GH_ParamManager
        {
            internal readonly List<Param> Params = new List<Param>();

            internal void Add(params object[] defaults) =>
                Params.Add(new Param { Default = defaults.ToList() });
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            public void AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add(@default);
            public void AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double @default) => Add(@default);
            public void AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int @default) => Add(@default);
            public void AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add(@default);
            public void AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add();
            public void AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add();
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            public void AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add();
            public void AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add();
            public void AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add();
        }

        private class DataAccess : IGH_DataAccess
        {
            internal GH_Component Owner;

            // An input with no data of its own takes the default that it was registered with.
            private List<object> Input(int index) => Owner.inputs.Params[index].Data ?? Owner.inputs.Params[index].Default;

            public bool GetData<T>(int index, ref T destination)
            {
                var data = Input(index);
                // Only data already of type T is taken. Grasshopper converts through the
                // parameter's type, so an int given to a number input arrives as a double there,
                // while here GetData<double> returns false.
                if (data.Count == 0 || !(data[0] is T t))
                    return false;
                destination = t;
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                var data = Input(index);
                list.AddRange(data.OfType<T>());
                return data.Count > 0;
            }

            public bool SetData(int paramIndex, object data)
            {
                Owner.outputs.Params[paramIndex].Data = new List<object> { data };
                return true;
            }

            public bool SetDataList(int paramIndex, IEnumerable data)
            {
                Owner.outputs.Params[paramIndex].Data = data.Cast<object>().ToList();
                return true;
            }
        }

        private readonly GH_InputParamManager inputs = new GH_InputParamManager();
        private readonly GH_OutputParamManager outputs = new GH_OutputParamManager();
        private readonly List<(GH_RuntimeMessageLevel level, string text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(inputs);
            RegisterOutputParams(outputs);
        }

        public string Name { get; }
        public string NickName { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public string Message { get; set; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, null, click) { Enabled = enabled, Checked = @checked };
            menu.Items.Add(item);
            return item;
        }

        /// <summary>The stand-in keeps no undo history.</summary>
        public void RecordUndoEvent(string name) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            messages.Where(m => m.level == level).Select(m => m.text).ToList();

        /// <summary>Sets an input's data (one value for an item input); no values clears it.</summary>
        public void SetInput(int index, params object[] data) => inputs.Params[index].Data = data.Length > 0 ? data.ToList() : null;

        public IList<object> GetOutput(int index) => outputs.Params[index].Data;

        /// <summary>Clears the outputs and runtime messages, then solves once.</summary>
        public void ComputeData()
        {
            messages.Clear();
            outputs.Params.ForEach(p => p.Data = new List<object>());
            // Grasshopper runs SolveInstance once per iteration over the inputs' data, so a list
            // on an item input is solved item by item. This stub calls it once, and an item input
            // sees only its first value.
            SolveInstance(new DataAccess { Owner = this });
        }
    }
}
