/*
 * Identifies a task whose priority is set, along with a flag and the operator.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    public class SetPriorityCommand : CommandValidator<SetPriorityCommand>
    {
        public int Id { get; set; }
        public int ManualFlg { get; set; }
        public int Operator { get; set; }

        protected override void Validation()
        {
            // NotEmpty rejects 0 as an Id.
            RuleFor(r => r.Id).NotEmpty().WithMessage("标识不允许空");
        }
    }
}
