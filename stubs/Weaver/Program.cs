// Stand-in for Mirror's weaver: in each [Command], [ClientRpc] and [TargetRpc] method the body moves to
// UserCode_<Name>, and the method itself calls NetworkBehaviour.Send(kind, name, arguments).
// An assembly that is already woven is left as it is.
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

string path = args[0];
var resolver = new DefaultAssemblyResolver();
resolver.AddSearchDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
using var module = ModuleDefinition.ReadModule(path, new ReaderParameters { ReadWrite = true, ReadSymbols = true, AssemblyResolver = resolver });
var methods = module.Types.SelectMany(t => t.Methods)
    .Select(m => (method: m, kind: m.CustomAttributes.Select(a => a.AttributeType.FullName)
        .FirstOrDefault(n => n is "Mirror.CommandAttribute" or "Mirror.ClientRpcAttribute" or "Mirror.TargetRpcAttribute")))
    .Where(x => x.kind != null).ToList();
if (methods.Count == 0 || module.Types.Any(t => t.Methods.Any(m => m.Name.StartsWith("UserCode_"))))
    return;

TypeReference behaviour = module.GetTypeReferences().First(t => t.FullName == "Mirror.NetworkBehaviour");
var send = new MethodReference("Send", module.TypeSystem.Void, behaviour) { HasThis = true };
send.Parameters.Add(new ParameterDefinition(module.TypeSystem.String));
send.Parameters.Add(new ParameterDefinition(module.TypeSystem.String));
send.Parameters.Add(new ParameterDefinition(new ArrayType(module.TypeSystem.Object)));

foreach (var (method, kind) in methods)
{
    var user = new MethodDefinition("UserCode_" + method.Name, method.Attributes, method.ReturnType);
    foreach (ParameterDefinition p in method.Parameters) user.Parameters.Add(new ParameterDefinition(p.Name, p.Attributes, p.ParameterType));
    user.Body = method.Body;
    foreach (SequencePoint point in method.DebugInformation.SequencePoints) user.DebugInformation.SequencePoints.Add(point);
    user.DebugInformation.Scope = method.DebugInformation.Scope;
    method.DeclaringType.Methods.Add(user);

    method.Body = new MethodBody(method);
    method.DebugInformation.SequencePoints.Clear();
    method.DebugInformation.Scope = null;
    ILProcessor il = method.Body.GetILProcessor();
    il.Emit(OpCodes.Ldarg_0);
    il.Emit(OpCodes.Ldstr, kind.Substring("Mirror.".Length, kind.Length - "Mirror.".Length - "Attribute".Length));
    il.Emit(OpCodes.Ldstr, method.Name);
    il.Emit(OpCodes.Ldc_I4, method.Parameters.Count);
    il.Emit(OpCodes.Newarr, module.TypeSystem.Object);
    for (int i = 0; i < method.Parameters.Count; i++)
    {
        il.Emit(OpCodes.Dup);
        il.Emit(OpCodes.Ldc_I4, i);
        il.Emit(OpCodes.Ldarg, method.Parameters[i]);
        if (method.Parameters[i].ParameterType.IsValueType) il.Emit(OpCodes.Box, method.Parameters[i].ParameterType);
        il.Emit(OpCodes.Stelem_Ref);
    }
    il.Emit(OpCodes.Call, send);
    il.Emit(OpCodes.Ret);
}
module.Write(new WriterParameters { WriteSymbols = true });
