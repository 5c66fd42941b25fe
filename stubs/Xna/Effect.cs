// Stand-in for XNA 3.1's effects: an Effect has the parameters (name, type, array length) and the
// techniques and passes that its .fx file declares; an unknown name gives null, and SetValue checks the
// value's type against the declaration, as XNA does. Begin, End and the passes draw nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Holds nothing, so parameters declared shared are not shared between effects, as an XNA 3.1
    /// pool would share them.
    /// </summary>
    public class EffectPool
    {
    }

    public class EffectParameter
    {
        readonly string type;
        readonly int elements;

        internal EffectParameter(string name, string type, int elements)
        {
            Name = name;
            this.type = type;
            this.elements = elements;
        }

        public string Name { get; private set; }
        internal object Value { get; private set; }

        void Set(object value, string valueType, int count)
        {
            if (valueType != type || count > elements || (count == 0) != (elements == 0))
                throw new InvalidCastException("Parameter " + Name + " is " + type + (elements > 0 ? "[" + elements + "]" : "") + ", not " + valueType + ".");
            Value = value;
        }

        public void SetValue(Matrix value) { Set(value, "float4x4", 0); }
        public void SetValue(Vector4 value) { Set(value, "float4", 0); }
        public void SetValue(Vector3 value) { Set(value, "float3", 0); }
        public void SetValue(Vector2 value) { Set(value, "float2", 0); }
        public void SetValue(float value) { Set(value, "float", 0); }
        public void SetValue(int value) { Set(value, "int", 0); }
        public void SetValue(bool value) { Set(value, "bool", 0); }
        public void SetValue(Texture value) { Set(value, "texture", 0); }
        public void SetValue(float[] value) { Set(value, "float", value.Length); }
        public void SetValue(Vector2[] value) { Set(value, "float2", value.Length); }
        public void SetValue(Vector3[] value) { Set(value, "float3", value.Length); }
        public void SetValue(Vector4[] value) { Set(value, "float4", value.Length); }
    }

    public class EffectParameterCollection : ReadOnlyCollection<EffectParameter>
    {
        internal EffectParameterCollection(IList<EffectParameter> list)
            : base(list)
        {
        }

        public EffectParameter this[string name]
        {
            get { return this.FirstOrDefault(p => p.Name == name); }
        }
    }

    public class EffectPass
    {
        internal EffectPass(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        internal EffectPassCollection(IList<EffectPass> list)
            : base(list)
        {
        }
    }

    public class EffectTechnique
    {
        internal EffectTechnique(string name, IList<EffectPass> passes)
        {
            Name = name;
            Passes = new EffectPassCollection(passes);
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    public class EffectTechniqueCollection : ReadOnlyCollection<EffectTechnique>
    {
        internal EffectTechniqueCollection(IList<EffectTechnique> list)
            : base(list)
        {
        }

        public EffectTechnique this[string name]
        {
            get { return this.FirstOrDefault(t => t.Name == name); }
        }
    }

    public class Effect
    {
        static readonly Regex Comments = new Regex(@"//[^\n]*|/\*.*?\*/", RegexOptions.Singleline);
        static readonly Regex Declaration = new Regex(@"^(?:(?:uniform|extern|shared|const)\s+)*(\w+)\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?\s*(?::[^=;]*)?(?:=.*)?$", RegexOptions.Singleline);
        static readonly Regex Technique = new Regex(@"^technique\w*\s+(\w+)\s*\{(.*)\}$", RegexOptions.Singleline);
        static readonly Regex Pass = new Regex(@"pass\s+(\w+)");

        protected Effect(GraphicsDevice graphicsDevice, IList<EffectParameter> parameters, IList<EffectTechnique> techniques)
        {
            Parameters = new EffectParameterCollection(parameters);
            Techniques = new EffectTechniqueCollection(techniques);
            CurrentTechnique = Techniques.Count > 0 ? Techniques[0] : null;
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin()
        {
        }

        public void End()
        {
        }

        /// <summary>
        /// Sends nothing; in XNA 3.1 it uploads the parameter values changed after a pass's Begin
        /// to the device.
        /// </summary>
        public void CommitChanges()
        {
        }

        // Reads the global declarations and the techniques of an .fx file (top level: outside braces).
        internal static Effect FromSource(GraphicsDevice graphicsDevice, string source)
        {
            List<EffectParameter> parameters = new List<EffectParameter>();
            List<EffectTechnique> techniques = new List<EffectTechnique>();
            source = Comments.Replace(source, "");
            int depth = 0, start = 0;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '{')
                    depth++;
                else if (c == '}' && --depth == 0 || c == ';' && depth == 0)
                {
                    string statement = source.Substring(start, i + 1 - start).Trim().TrimEnd(';').Trim();
                    start = i + 1;
                    Match technique = Technique.Match(statement);
                    Match declaration = Declaration.Match(statement);
                    if (technique.Success)
                        techniques.Add(new EffectTechnique(technique.Groups[1].Value,
                            Pass.Matches(technique.Groups[2].Value).Select(m => new EffectPass(m.Groups[1].Value)).ToList()));
                    else if (declaration.Success)
                        parameters.Add(new EffectParameter(declaration.Groups[2].Value, TypeName(declaration.Groups[1].Value),
                            declaration.Groups[3].Success ? int.Parse(declaration.Groups[3].Value) : 0));
                }
            }
            return new Effect(graphicsDevice, parameters, techniques);
        }

        static string TypeName(string hlslType)
        {
            string type = hlslType.ToLowerInvariant();
            if (type == "matrix")
                return "float4x4";
            if (type.StartsWith("texture"))
                return "texture";
            if (type.StartsWith("sampler"))
                return "sampler";
            return type;
        }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice graphicsDevice, EffectPool effectPool)
            : base(graphicsDevice, new EffectParameter[0], new[] { new EffectTechnique("BasicEffect", new[] { new EffectPass("P0") }) })
        {
            World = View = Projection = Matrix.Identity;
            DiffuseColor = Vector3.One;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 DiffuseColor { get; set; }
        public Texture2D Texture { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public bool LightingEnabled { get; set; }

        /// <summary>
        /// Only turns lighting on; XNA's BasicEffect also sets up three directional lights, ambient
        /// light and specular values here.
        /// </summary>
        public void EnableDefaultLighting()
        {
            LightingEnabled = true;
        }
    }
}
