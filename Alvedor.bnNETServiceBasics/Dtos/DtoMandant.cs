/*
 * Holds a mandant's id, short code and description; ToString pads the id to three digits, so 7
 * prints as "(007) code : text".
 */
namespace Alvedor.bnNETServiceBasics.Dtos
{
    public class DtoMandant
    {
        public int firmenID { get; set; }
        public string firmenKuerzel { get; set; }
        public string firmenBezeichnung { get; set; }

        public override string ToString()
            => $"({firmenID:000}) {firmenKuerzel} : {firmenBezeichnung}";
    }
}
