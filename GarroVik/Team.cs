/*
 * Holds a team's name, owner id, a role and a status as plain properties, with Empty as a
 * ready-made blank team.
 */
namespace GarroVik
{
    public class Team
    {
		/// <summary>
		/// A new team starts with the Member role and empty name and owner id; Status keeps its
		/// enum default.
		/// </summary>
		public Team()
		{
			this.role = UserRoleEnum.Member;
			this.Name = "";
			this.OwnerId = "";
		}

		public UserRoleEnum Role
		{
			get
			{
				return this.role;
			}
			set
			{
				this.role = value;
			}
		}

		public TeamStatusEnum Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public string OwnerId
		{
			get
			{
				return this.ownerid;
			}
			set
			{
				this.ownerid = value;
			}
		}

		/// <summary>
		/// Each read builds a new Team, so changing one Empty result does not affect later ones.
		/// </summary>
		public static Team Empty
		{
			get
			{
				return new Team();
			}
		}

		private UserRoleEnum role;

		private TeamStatusEnum status;

		private string name;

		private string ownerid;
	}
}
