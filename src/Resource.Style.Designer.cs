using System.CodeDom.Compiler;

#pragma warning disable CS1591 // XML Doc Comments missing

namespace DalviLin {
  [GeneratedCode("Xamarin.Android.Build.Tasks", "13.1.99.45")]
  public partial class Resource {
    public partial class Style {
      private Style() {
      }
      static Style() {
        Android.Runtime.ResourceIdManager.UpdateIdValues ();
      }
    }
  }
}
