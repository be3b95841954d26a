// Stand-in for PlayMaker (HutongGames.PlayMaker): FsmVariables, an FSM's variables by name, and the global ones.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// The variables of one FSM (or the global ones). GetFsmX(name) answers the variable of that name and
    /// type, adding an empty one when there is none; FindFsmX(name) answers null then.
    /// </summary>
    public class FsmVariables
    {
        public static FsmVariables GlobalVariables { get; } = new FsmVariables();

        readonly List<NamedVariable> variables = new List<NamedVariable>();

        /// <summary>Adds the variable (unless one of that name and type is there) and answers the one held.</summary>
        public T Add<T>(T variable) where T : NamedVariable
        {
            T held = Find<T>(variable.Name);
            if (held != null) return held;
            variable.UseVariable = true;
            variables.Add(variable);
            return variable;
        }

        public NamedVariable[] GetAllNamedVariables() => variables.ToArray();
        public NamedVariable[] GetNamedVariables(VariableType type) => variables.Where(v => v.VariableType == type).ToArray();
        public FsmGameObject[] GameObjectVariables => variables.OfType<FsmGameObject>().ToArray();

        T Find<T>(string name) where T : NamedVariable => variables.OfType<T>().FirstOrDefault(v => v.Name == name);
        T Get<T>(string name) where T : NamedVariable, new() => Find<T>(name) ?? Add(new T { Name = name });

        public FsmInt FindFsmInt(string name) => Find<FsmInt>(name);
        public FsmString FindFsmString(string name) => Find<FsmString>(name);

        public FsmInt GetFsmInt(string name) => Get<FsmInt>(name);
        public FsmFloat GetFsmFloat(string name) => Get<FsmFloat>(name);
        public FsmBool GetFsmBool(string name) => Get<FsmBool>(name);
        public FsmString GetFsmString(string name) => Get<FsmString>(name);
        public FsmVector2 GetFsmVector2(string name) => Get<FsmVector2>(name);
        public FsmVector3 GetFsmVector3(string name) => Get<FsmVector3>(name);
        public FsmGameObject GetFsmGameObject(string name) => Get<FsmGameObject>(name);
        public FsmObject GetFsmObject(string name) => Get<FsmObject>(name);
        public FsmArray GetFsmArray(string name) => Get<FsmArray>(name);
    }
}
