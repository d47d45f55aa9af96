// Stand-in for the .NET Framework's Windows Workflow Foundation 3 (System.Workflow.Activities.Rules),
// which no package registry serves. It reads the subset of WF3's RuleDefinitions XML that this
// project's rules use: equality between a property of the workflow and a primitive value.
namespace System.Workflow.Activities.Rules
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Workflow.ComponentModel;
    using System.Xml.Linq;

    /// <summary>
    /// Names a RuleExpressionCondition in the rules that the root workflow's assembly embeds as
    /// "&lt;namespace&gt;.&lt;class&gt;.rules".
    /// </summary>
    public class RuleConditionReference : ActivityCondition
    {
        public string ConditionName { get; set; }

        public override bool Evaluate(Activity activity, IServiceProvider provider)
        {
            Activity root = activity;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            string resource = root.GetType().FullName + ".rules";
            using (Stream stream = root.GetType().Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException("The rules resource " + resource + " is not embedded in " + root.GetType().Assembly.GetName().Name + ".");
                }
                XElement condition = XDocument.Load(stream).Descendants()
                    .FirstOrDefault(e => e.Name.LocalName == "RuleExpressionCondition" && (string)e.Attribute("Name") == this.ConditionName);
                if (condition == null)
                {
                    throw new InvalidOperationException("The condition \"" + this.ConditionName + "\" is not in the rules " + resource + ".");
                }
                return (bool)EvaluateExpression(Part(condition, "Expression"), root);
            }
        }

        private static object EvaluateExpression(XElement expression, Activity root)
        {
            switch (expression.Name.LocalName)
            {
                case "CodeThisReferenceExpression":
                    return root;
                case "CodePrimitiveExpression":
                    XElement value = Part(expression, "Value");
                    return Convert.ChangeType(value.Value, Type.GetType("System." + value.Name.LocalName), CultureInfo.InvariantCulture);
                case "CodePropertyReferenceExpression":
                    object target = EvaluateExpression(Part(expression, "TargetObject"), root);
                    return target.GetType().GetProperty((string)expression.Attribute("PropertyName")).GetValue(target);
                case "CodeBinaryOperatorExpression":
                    if ((string)expression.Attribute("Operator") == "ValueEquality")
                    {
                        // object.Equals is false for equal numbers of different types, such as
                        // Int32 9 and Int64 9. The WF3 rule engine converts numeric operands
                        // before it compares them.
                        return Equals(EvaluateExpression(Part(expression, "Left"), root), EvaluateExpression(Part(expression, "Right"), root));
                    }
                    break;
            }
            throw new NotSupportedException("This stand-in does not evaluate " + expression.Name.LocalName + " " + (string)expression.Attribute("Operator") + ".");
        }

        /// <summary>The element inside a property element such as &lt;CodeBinaryOperatorExpression.Left&gt;.</summary>
        private static XElement Part(XElement element, string property)
        {
            return element.Elements().First(e => e.Name.LocalName == element.Name.LocalName + "." + property).Elements().First();
        }
    }
}
