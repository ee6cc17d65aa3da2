/*
 * Identifies a task by Id, with a code, a message and the operator.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    public class SetRollTaskCommand : CommandValidator<SetRollTaskCommand>
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        public int Operator { get; set; }
        protected override void Validation()
        {
            // Only Id is checked; NotEmpty rejects 0.
            RuleFor(r => r.Id).NotEmpty().WithMessage("标识不允许空");
        }
    }
}
