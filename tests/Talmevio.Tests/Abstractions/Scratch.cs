using System; using System.Linq; using System.Net; using Xunit; using Xunit.Abstractions;
using Talmevio.Abstractions; using Talmevio.Contracts; using Talmevio.Documents;
namespace Talmevio.Tests.Abstractions {
public class Scratch { readonly ITestOutputHelper o; public Scratch(ITestOutputHelper o){this.o=o;}
[Fact] public void Run() {
 void T(Func<object> f){ try { o.WriteLine("=> " + (f()?.ToString() ?? "null")); } catch(Exception e){ o.WriteLine("EX " + e.GetType().Name + " " + e.Message);} }
 T(()=>Type.GetType("Talmevio.Contracts.Device, Talmevio.Contracts, Version=9.9.9.9"));
 T(()=>Type.GetType("Talmevio.Contracts.Device , Talmevio.Contracts , Culture=xx"));
 T(()=>Type.GetType("Talmevio.Contracts.Device, Talmevio.Contracts, PublicKeyToken=0123456789abcdef"));
 T(()=>SystemTypes.InferType("Talmevio.Contracts.Device, Talmevio.Contracts, PublicKeyToken=0123456789abcdef"));
 T(()=>Type.GetType("Talmevio.Contracts.Device, Talmevio.Contracts, Foo"));
 T(()=>SystemTypes.InferType("Talmevio.Contracts.Device, Talmevio.Contracts, Foo"));
 T(()=>Type.GetType("Talmevio.Contracts.Device, Talmevio.Contracts, Version=x"));
 T(()=>SystemTypes.InferType("Talmevio.Contracts.Device, Talmevio.Contracts, Version=x"));
}}}
