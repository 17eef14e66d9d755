[System.Diagnostics.DebuggerNonUserCode()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
internal sealed class StringResources
{

   private static global::System.Resources.ResourceManager resourceMan;

   private static global::System.Globalization.CultureInfo resourceCulture;

   [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
   internal StringResources()
   {
   }

   internal static global::System.Resources.ResourceManager GetResourceManager()
   {
      if (object.ReferenceEquals(resourceMan, null))
      {
         global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DataProcessor.Properties.Resources", typeof(StringResources).Assembly);
         resourceMan = temp;
      }
      return resourceMan;
   }

   internal static global::System.Globalization.CultureInfo GetResourceCulture()
   {
      return resourceCulture;
   }

   internal static void SetResourceCulture(global::System.Globalization.CultureInfo value)
   {
      resourceCulture = value;
   }
}
