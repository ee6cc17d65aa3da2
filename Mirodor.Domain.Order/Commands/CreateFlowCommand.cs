/*
 * Carries the name, nodes and paths of a new workflow; after handling, Id holds the id of the
 * stored flow.
 */
using System.Collections.Generic;
using Mirodor.Domain.Order.Models;

namespace Mirodor.Domain.Order.Commands
{
    /// <summary>
    /// 任务流程新增
    /// </summary>
    public class CreateFlowCommand : CommandValidator<CreateFlowCommand>, ICommand
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 节点
        /// </summary>
        public IEnumerable<FlowNode> Nodes { get; set; }
        /// <summary>
        /// 连线
        /// </summary>
        public IEnumerable<FlowPath> Paths { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Name, "名称")
                .NotEmpty();
            // A flow needs at least one node; paths may be left out, since FlowStore.Save treats
            // null Paths as none.
            RuleFor(r => r.Nodes, "节点")
                .NotEmpty();
        }

        /// <summary>
        /// 流程标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
