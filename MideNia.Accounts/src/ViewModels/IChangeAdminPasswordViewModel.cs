/*
 * Contract for a view model holding current, new and confirmation passwords.
 */
using System;

namespace MideNia.Accounts.ViewModels
{
    public interface IChangeAdminPasswordViewModel
    {
        String CurrentPassword { get; set; }
        String NewPassword { get; set; }
        String ConfirmPassword { get; set; }
    }
}
