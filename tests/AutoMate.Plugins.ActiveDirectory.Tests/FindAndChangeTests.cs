/*
 * Tests the steps that find, read, move, rename, change and delete objects, each working on
 * objects made through the client under the test's own unit. Output is read from the runtime that
 * Run returns: Variables for single values, Datasets for tables and Result for yes-or-no steps.
 * The last test checks that failures from the directory reach the host as ActivityException.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory;
using Xunit;

namespace AutoMate.Plugins.ActiveDirectory.Tests
{
    public class FindAndChangeTests : DirectoryTest
    {
        private string NewObject(string parent, string name, ObjectSlimType type)
        {
            Client(parent).CreateObject(name, type);
            // An organizational unit is named by OU= and every other object by CN=, matching how
            // the client is expected to name what it creates.
            return Under(parent, (type == ObjectSlimType.OrganizationalUnit ? "OU=" : "CN=") + name);
        }

        [Fact]
        public void DeleteObject_DeletesTheObjectWithAllItHolds()
        {
            var branch = NewObject(Ou, "Branch", ObjectSlimType.OrganizationalUnit);
            // Branch holds Inner, which holds a contact, so the delete has to take a whole
            // subtree.
            NewObject(NewObject(branch, "Inner", ObjectSlimType.OrganizationalUnit), "Supplier", ObjectSlimType.Contact);
            Run<DeleteObjectRuntime>(new DeleteObjectBinder { RLDAPPath = branch });
            // Checks by name and type through the client rather than by binding to the deleted
            // path.
            Assert.False(Client(Ou).ObjectExist("Branch", ObjectType.OrganizationalUnit));
        }

        [Fact]
        public void MoveObject_PutsTheObjectUnderTheNewParent()
        {
            var contact = NewObject(Ou, "Supplier", ObjectSlimType.Contact);
            var branch = NewObject(Ou, "Branch", ObjectSlimType.OrganizationalUnit);
            Run<MoveObjectRuntime>(new MoveObjectBinder { RLDAPPath = contact, RNewLDAPPath = branch });
            Assert.Equal("Supplier", Value(Under(branch, "CN=Supplier"), "name"));
        }

        [Fact]
        public void RenameObject_KeepsTheNamingAttribute()
        {
            var branch = NewObject(Ou, "Branch", ObjectSlimType.OrganizationalUnit);
            Run<RenameObjectRuntime>(new RenameObjectBinder { RLDAPPath = branch, RName = "Office" });
            // The renamed unit keeps its OU= form, and its ou attribute follows the new name.
            Assert.Equal("Office", Value(Under(Ou, "OU=Office"), "ou"));
        }

        [Fact]
        public void SetObjectProperty_AndGetObjectProperty_WriteAndReadAnAttribute()
        {
            var contact = NewObject(Ou, "Supplier", ObjectSlimType.Contact);
            Run<SetObjectPropertyRuntime>(new SetObjectPropertyBinder { RLDAPPath = contact, RPropertyName = "description", RPropertyValue = "Paper" });
            Assert.Equal("Paper", Value(contact, "description"));

            var get = Run<GetObjectPropertyRuntime>(new GetObjectPropertyBinder { RLDAPPath = contact, RName = "objectClass", RResultVariable = "classes" });
            // A multi-valued attribute comes back as one string, its values joined with ", " in
            // the order the directory returns them.
            Assert.Equal("top, person, organizationalPerson, contact", get.Variables["classes"]);
        }

        [Fact]
        public void GetObjectDataset_GivesOneRowWithAColumnPerAttribute()
        {
            var contact = NewObject(Ou, "Supplier", ObjectSlimType.Contact);
            var dataset = Run<GetObjectDatasetRuntime>(new GetObjectDatasetBinder { RLDAPPath = contact, RDataset = "props" }).Datasets["props"];
            // One row for the object; its name column holds the name attribute.
            Assert.Equal("Supplier", Assert.Single(dataset.Rows.Cast<DataRow>())["name"]);
        }

        [Fact]
        public void GetGroupMembers_GivesTheMembersNamesAndPaths()
        {
            var user = NewUser(Ou, "Dana");
            Client(Ou).CreateGroup(new CreateGroupConstruct { Name = "Ops" + Id, Type = GroupType.Security, Scope = GroupScope.Global });
            var group = Under(Ou, "CN=Ops" + Id);
            Client(group).ModifyGroup(GroupAction.AddUsers, null, new List<string> { user }, null);

            var row = Assert.Single(Run<GetGroupMembersRuntime>(new GetGroupMemberBinder { RLDAPPath = group, RDataset = "members" })
                .Datasets["members"].Rows.Cast<DataRow>());
            // Each row holds the member's name and then its path, and the path equals the one
            // NewUser built.
            Assert.Equal(new object[] { "Dana", user }, row.ItemArray);
        }

        [Fact]
        public void GetObjectPath_AndObjectExist_FindAnObjectByNameAndType()
        {
            var contact = NewObject(NewObject(Ou, "Branch", ObjectSlimType.OrganizationalUnit), "Supplier", ObjectSlimType.Contact);
            var path = Run<GetObjectPathRuntime>(new GetObjectPathBinder
            {
                RLDAPPath = Ou, RName = "Supplier", ObjectTypeMode = ObjectType.Contact, RResultVariable = "path"
            }).Variables["path"];
            // Only the DN parts are compared, so the server parts of the two paths don't have to
            // match.
            Assert.Equal(Dn(contact), Dn((string)path));

            // ObjectExist is a conditional step, so its answer is read from Result rather than
            // from a variable.
            bool? Exists(ObjectType type) => Run<ObjectExistRuntime>(new ObjectExistBinder { RLDAPPath = Ou, RName = "Supplier", ObjectType = type }).Result;
            Assert.True(Exists(ObjectType.Contact));
            // Only a contact named Supplier exists, so asking for a group of that name gives
            // false.
            Assert.False(Exists(ObjectType.Group));
        }

        [Fact]
        public void ListObjectPath_FindsByTypeAndName_ByFilter_AndByQuery()
        {
            var branch = NewObject(Ou, "Branch", ObjectSlimType.OrganizationalUnit);
            NewObject(Ou, "Supplier", ObjectSlimType.Contact);
            NewObject(branch, "Carrier", ObjectSlimType.Contact);
            int Rows(ListObjectPathBinder binder)
            {
                binder.RParamDataset = "found";
                return Run<ListObjectPathRuntime>(binder).Datasets["found"].Rows.Count;
            }

            // Carrier sits in Branch, one level down, so this search by type and name reaches
            // below Ou and finds just that contact.
            Assert.Equal(1, Rows(new ListObjectPathBinder { RLDAPPath = Ou, ObjectTypeMode = ObjectType.Contact, RFilter = "Carrier" }));
            // The custom filter under Ou matches both contacts: Supplier directly under it and
            // Carrier in Branch.
            Assert.Equal(2, Rows(new ListObjectPathBinder { QueryMode = QueryType.QueryPath, RLDAPPath = Ou, RCustomFilter = "(objectClass=contact)" }));
            // The query uses the "<base>;filter;attributes;scope" form; the onelevel scope stops
            // at Ou's direct children, so only Supplier counts.
            Assert.Equal(1, Rows(new ListObjectPathBinder { QueryMode = QueryType.Query, RQuery = "<" + Ou + ">;(objectClass=contact);ADsPath;onelevel" }));
        }

        [Fact]
        public void Errors_ReachTheHostAsActivityExceptions()
        {
            var contact = NewObject(Ou, "Supplier", ObjectSlimType.Contact);
            // A wrong password in the binder makes the bind fail.
            Assert.Throws<ActivityException>(() => Run<GetObjectPropertyRuntime>(new GetObjectPropertyBinder
            {
                RLDAPPath = contact, RName = "name", RResultVariable = "name", UserPassword = "wrong"
            }));
            // A contact named Supplier already exists under Ou, so creating another one fails.
            Assert.Throws<ActivityException>(() => Run<CreateObjectRuntime>(new CreateObjectBinder
            {
                RLDAPPath = Ou, RName = "Supplier", ObjectSlimType = ObjectSlimType.Contact
            }));
        }
    }
}
