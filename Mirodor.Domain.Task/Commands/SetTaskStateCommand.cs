/*
 * Sets a task's state, with a message, a type and the operator.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    public class SetTaskStateCommand : CommandValidator<SetTaskStateCommand>
    {
        public int Id { get; set; }
        public string State { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        public int Operator { get; set; }

        protected override void Validation()
        {
            // Only Id is checked, so State, Message and Type may be empty.
            RuleFor(r => r.Id).NotEmpty().WithMessage("标识不允许空");
        }
    }
}
