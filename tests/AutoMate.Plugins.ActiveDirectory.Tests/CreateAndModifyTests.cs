using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory;
using Xunit;

namespace AutoMate.Plugins.ActiveDirectory.Tests
{
    public class CreateAndModifyTests : DirectoryTest
    {
        [Fact]
        public void CreateUser_SetsTheAccountOptions_AndCopiesTheTemplatesPlaceAndGroups()
        {
            // With no template, the user is created directly under Ou as CN=Ann Lee, named by
            // RFullName.
            Run<CreateUserRuntime>(new CreateUserBinder
            {
                RLDAPPath = Ou, FirstName = "Ann", Initials = "B", LastName = "Lee", RFullName = "Ann Lee",
                RUserLogon = "ann" + Id + "@test.local", RUserPreLogon = "ann" + Id, Password = UserPassword,
                Email = "ann@test.local", IsMustChangePwd = true, IsCanNotChangePwd = true, IsPwdNeverExpires = true,
                IsAccountDisable = true
            });
            var ann = Under(Ou, "CN=Ann Lee");
            Assert.Equal(new[] { "Ann", "B", "Lee", "ann@test.local", "ann" + Id },
                new[] { Value(ann, "givenName"), Value(ann, "initials"), Value(ann, "sn"), Value(ann, "mail"), Value(ann, "sAMAccountName") });
            // The expected flags OR to 0x10242, or "66114": 0x200 normal account, 0x2 disabled,
            // 0x40 password cannot change and 0x10000 password never expires, as Active Directory
            // defines userAccountControl.
            Assert.Equal((0x200 | 0x2 | 0x40 | 0x10000).ToString(), Value(ann, "userAccountControl"));
            // A pwdLastSet of 0 is how Active Directory marks a password that must be changed at
            // next logon, as IsMustChangePwd asks.
            Assert.Equal("0", Value(ann, "pwdLastSet"));

            // a template user in a container of its own (as CN=Users), member of a security group
            var templates = new DirectoryEntry(Ou, User, Password).Children.Add("CN=Templates", "container");
            templates.Properties["objectClass"].Value = "container";
            // Children.Add only builds the entry in memory; nothing exists in the directory until
            // CommitChanges.
            templates.CommitChanges();
            var template = NewUser(Under(Ou, "CN=Templates"), "Template");
            Client(Ou).CreateGroup(new CreateGroupConstruct { Name = "Staff" + Id, Type = GroupType.Security, Scope = GroupScope.Global });
            var staff = Under(Ou, "CN=Staff" + Id);
            // The template's group membership is set up through the client, so the step under test
            // only has to copy it.
            Client(staff).ModifyGroup(GroupAction.AddUsers, null, new List<string> { template }, null);

            Run<CreateUserRuntime>(new CreateUserBinder
            {
                RLDAPPath = Ou, RFullName = "Bob", RUserLogon = "bob" + Id + "@test.local", RUserPreLogon = "bob" + Id,
                Password = UserPassword, TemplatePath = template, IsCopyTemplateOU = true, IsCopyTemplateSecPerm = true
            });
            // With IsCopyTemplateOU, Bob is expected beside the template in CN=Templates rather
            // than directly under RLDAPPath.
            var bob = Under(Ou, "CN=Bob,CN=Templates");
            Assert.Contains(Dn(bob), Values(staff, "member"));
            // Reading Bob's name while bound as Bob, with his logon and password, shows that the
            // password was set and the account can sign in.
            Assert.Equal(new[] { "Bob" }, Values(bob, "name", "bob" + Id + "@test.local", UserPassword));
        }

        [Fact]
        public void CreateGroup_SetsNamesTypeAndScope()
        {
            Run<CreateGroupRuntime>(new CreateGroupBinder
            {
                RLDAPPath = Ou, RName = "Sales" + Id, Display = "Sales team", Description = "All of sales",
                GroupType = GroupType.Security, GroupScope = GroupScope.Universal
            });
            var group = Under(Ou, "CN=Sales" + Id);
            // 8 | int.MinValue is -2147483640: the universal scope bit plus the security bit
            // 0x80000000, which is the int's sign bit.
            Assert.Equal(new[] { "Sales" + Id, "Sales team", "All of sales", (8 | int.MinValue).ToString() },
                new[] { Value(group, "sAMAccountName"), Value(group, "displayName"), Value(group, "description"), Value(group, "groupType") });
        }

        [Fact]
        public void CreateObject_NamesAnOrganizationalUnitByOU_AndOthersByCN()
        {
            Run<CreateObjectRuntime>(new CreateObjectBinder { RLDAPPath = Ou, RName = "Branch", ObjectSlimType = ObjectSlimType.OrganizationalUnit });
            Run<CreateObjectRuntime>(new CreateObjectBinder { RLDAPPath = Ou, RName = "Supplier", ObjectSlimType = ObjectSlimType.Contact });
            Assert.Contains("organizationalUnit", Values(Under(Ou, "OU=Branch"), "objectClass"));
            Assert.Contains("contact", Values(Under(Ou, "CN=Supplier"), "objectClass"));
        }

        [Fact]
        public void ModifyUser_DisablesEnablesResetsThePasswordAndMoves()
        {
            var user = NewUser(Ou, "Carl");
            Run<ModifyUserRuntime>(new ModifyUserBinder { RLDAPPath = user, UserAction = UserAction.Disable });
            // 514 is 512, a normal account, plus the disabled flag 2; enabling clears only that
            // flag, leaving 512.
            Assert.Equal("514", Value(user, "userAccountControl"));
            Run<ModifyUserRuntime>(new ModifyUserBinder { RLDAPPath = user, UserAction = UserAction.Enable });
            Assert.Equal("512", Value(user, "userAccountControl"));

            Run<ModifyUserRuntime>(new ModifyUserBinder { RLDAPPath = user, UserAction = UserAction.ResetPassword, ResetPassword = "N3w!Passw0rd" });
            // Binding as Carl with the new password shows that the reset took effect.
            Assert.Equal(new[] { "Carl" }, Values(user, "name", "carl" + Id + "@test.local", "N3w!Passw0rd"));

            Client(Ou).CreateObject("Moved", ObjectSlimType.OrganizationalUnit);
            // For the Move action RName carries the destination path, and the Moved unit has to
            // exist before the step runs.
            Run<ModifyUserRuntime>(new ModifyUserBinder { RLDAPPath = user, UserAction = UserAction.Move, RName = Under(Ou, "OU=Moved") });
            Assert.Equal("Carl", Value(Under(Ou, "CN=Carl,OU=Moved"), "name"));
        }

        [Fact]
        public void ModifyGroup_AddsAndRemovesUsers_RenamesAndMoves()
        {
            var users = new[] { NewUser(Ou, "Dana"), NewUser(Ou, "Eve") };
            Client(Ou).CreateGroup(new CreateGroupConstruct { Name = "Ops" + Id, Type = GroupType.Security, Scope = GroupScope.Global });
            var group = Under(Ou, "CN=Ops" + Id);
            // Every ModifyGroup binder gets the same new name and move target, so the steps differ
            // only in action and members; the test expects Rename to use Name and Move to use
            // CommonName.
            ModifyGroupBinder Step(GroupAction action, params string[] members) => new ModifyGroupBinder
            {
                RLDAPPath = group, GroupAction = action, Name = "Ops2", CommonName = Under(Ou, "OU=Moved"),
                UserAttribute = members.Select(ldap => new UserAttributeItem { Ldap = ldap }).ToList()
            };

            Run<ModifyGroupRuntime>(Step(GroupAction.AddUsers, users));
            Run<ModifyGroupRuntime>(Step(GroupAction.RemoveUsers, users[0]));
            // Adding Dana and Eve, then removing Dana, leaves exactly Eve's DN in member.
            Assert.Equal(new[] { Dn(users[1]) }, Values(group, "member"));

            Run<ModifyGroupRuntime>(Step(GroupAction.Rename));
            // After the rename the old CN=Ops path no longer names the group, so the path is
            // rebuilt for the move.
            group = Under(Ou, "CN=Ops2");
            Client(Ou).CreateObject("Moved", ObjectSlimType.OrganizationalUnit);
            Run<ModifyGroupRuntime>(Step(GroupAction.Move));
            Assert.Equal("Ops2", Value(Under(Ou, "CN=Ops2,OU=Moved"), "name"));
        }
    }
}
