/*
 * Registers this assembly's grain types with Orleans. The assembly-level attribute names the
 * populator class, and Orleans calls its Populate methods to fill the interface and class features
 * it assembles. Each grain interface is paired with a reference type, which callers use to send
 * requests, and a method invoker, which dispatches those requests on the hosting side to the grain
 * class listed alongside it.
 */
using global::Orleans;
using global::Orleans.Runtime;
using global::System;
using global::System.Buffers;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.Reflection;
using global::System.Net;
using global::System.Runtime.Serialization;
using global::System.Collections.Generic;

[assembly: global::Orleans.Metadata.FeaturePopulatorAttribute(typeof(global::OrleansGeneratedCode.OrleansCodeGenMirodor_Application_CommandFeaturePopulator))]
namespace OrleansGeneratedCode
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("OrleansCodeGen", "2.0.0.0")]
    internal sealed partial class OrleansCodeGenMirodor_Application_CommandFeaturePopulator : global::Orleans.Metadata.IFeaturePopulator<global::Orleans.Metadata.GrainInterfaceFeature>, global::Orleans.Metadata.IFeaturePopulator<global::Orleans.Metadata.GrainClassFeature>, global::Orleans.Metadata.IFeaturePopulator<global::Orleans.Serialization.SerializerFeature>
    {
        /// <summary>
        /// Adds one metadata entry per grain interface. Each entry ties the interface to its
        /// reference type, its invoker type and a fixed integer interface id. Orleans uses that id
        /// to route a request to the matching invoker, so callers and hosts must agree on it.
        /// </summary>
        public void Populate(global::Orleans.Metadata.GrainInterfaceFeature feature)
        {
            // The reference and invoker here must belong to this same interface, or calls would be
            // built and dispatched against the wrong method table.
            feature.Interfaces.Add(new global::Orleans.Metadata.GrainInterfaceMetadata(typeof (global::Mirodor.Application.Command.Interfaces.IAggregateGrain), typeof (global::Mirodor.Application.Command.Interfaces.OrleansCodeGenAggregateGrainReference), typeof (global::Mirodor.Application.Command.Interfaces.OrleansCodeGenAggregateGrainMethodInvoker), 1995576972));
            feature.Interfaces.Add(new global::Orleans.Metadata.GrainInterfaceMetadata(typeof (global::Mirodor.Application.Command.Interfaces.IStockGrain), typeof (global::Mirodor.Application.Command.Interfaces.OrleansCodeGenStockGrainReference), typeof (global::Mirodor.Application.Command.Interfaces.OrleansCodeGenStockGrainMethodInvoker), -1347076474));
            feature.Interfaces.Add(new global::Orleans.Metadata.GrainInterfaceMetadata(typeof (global::Mirodor.Application.Command.Interfaces.ITaskGrain), typeof (global::Mirodor.Application.Command.Interfaces.OrleansCodeGenTaskGrainReference), typeof (global::Mirodor.Application.Command.Interfaces.OrleansCodeGenTaskGrainMethodInvoker), -1154821925));
            feature.Interfaces.Add(new global::Orleans.Metadata.GrainInterfaceMetadata(typeof (global::Mirodor.Application.Command.Interfaces.IWcsGrain), typeof (global::Mirodor.Application.Command.Interfaces.OrleansCodeGenWcsGrainReference), typeof (global::Mirodor.Application.Command.Interfaces.OrleansCodeGenWcsGrainMethodInvoker), -2048503388));
        }
        /// <summary>
        /// Lists the concrete grain classes Orleans may activate. A new grain needs both an
        /// interface entry in the method above and a class entry here.
        /// </summary>
        public void Populate(global::Orleans.Metadata.GrainClassFeature feature)
        {
            // Each class is registered only by its type. Orleans reads the rest of the class's
            // metadata from that type.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof (global::Mirodor.Application.Command.Implements.AggregateGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof (global::Mirodor.Application.Command.Implements.StockGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof (global::Mirodor.Application.Command.Implements.TaskGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof (global::Mirodor.Application.Command.Implements.WcsGrain)));
        }
    }
}
