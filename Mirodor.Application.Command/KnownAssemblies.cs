using Orleans.CodeGeneration;

// 经 Grain 调用传递的命令来自这些领域程序集，由 Orleans 代码生成器为其生成序列化器。
[assembly: KnownAssembly(typeof(Mirodor.Domain.ICommand), TreatTypesAsSerializable = true)]
[assembly: KnownAssembly(typeof(Mirodor.Domain.Task.DependencyInjection), TreatTypesAsSerializable = true)]
[assembly: KnownAssembly(typeof(Mirodor.Domain.Stock.DependencyInjection), TreatTypesAsSerializable = true)]
[assembly: KnownAssembly(typeof(Mirodor.Domain.Wcs.DependencyInjection), TreatTypesAsSerializable = true)]
