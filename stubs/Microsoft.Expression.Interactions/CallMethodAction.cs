// Stands in for CallMethodAction of Microsoft.Expression.Interactions (Blend SDK), which no registry here serves.
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Microsoft.Expression.Interactivity.Core
{
    /// <summary>
    /// Calls the public parameterless method named MethodName on TargetObject.
    /// </summary>
    public class CallMethodAction : TriggerAction<DependencyObject>
    {
        public string MethodName { get; set; }

        public object TargetObject { get; set; }

        protected override void Invoke(object parameter)
        {
            this.TargetObject.GetType().GetMethod(this.MethodName, Type.EmptyTypes).Invoke(this.TargetObject, null);
        }
    }
}
